/*
 * Zooms the camera with a two-finger pinch. When both fingers move in nearly opposite directions,
 * more than 150 degrees apart, the change in the distance between them changes the orthographic
 * size or the field of view.
 */
using UnityEngine;
public class PinchZoom : MonoBehaviour
{

  public Camera camera;

  public float perspectiveZoomSpeed = 0.05f;
  public float orthoZoomSpeed = 0.05f;

  void LateUpdate()
  {
    if (Input.touchCount == 2)
    {

      Touch touchZero = Input.GetTouch(0);
      Touch touchOne = Input.GetTouch(1);

      Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
      Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

      float angle = Vector2.Angle(touchZero.deltaPosition, touchOne.deltaPosition);

      if (angle > 150)
      {

        float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
        float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

        // Positive when the fingers close in: 200 px apart last frame and 180 now gives 20, which
        // adds 1.0 to orthographicSize at speed 0.05 before the 0.07 to 0.8 clamp.
        float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

        if (camera.orthographic)
        {
          camera.orthographicSize += deltaMagnitudeDiff * orthoZoomSpeed;
          camera.orthographicSize = Mathf.Clamp(camera.orthographicSize, 0.07f, 0.8f);
        }
        else
        {
          camera.fieldOfView += deltaMagnitudeDiff * perspectiveZoomSpeed;
          camera.fieldOfView = Mathf.Clamp(camera.fieldOfView, 0.1f, 179.9f);
        }
      }
    }
  }
}
