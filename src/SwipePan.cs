/*
 * Pans the camera transform when two touches move in roughly the same direction, less than 30
 * degrees apart; this range never overlaps PinchZoom's test for more than 150 degrees.
 */
using UnityEngine;
public class SwipePan : MonoBehaviour
{
  public Transform camera;

  public float perspectivePanSpeed = 0.05f;
  public float orthoPanSpeed = 0.05f;

  void LateUpdate()
  {
    if (Input.touchCount == 2)
    {

      Touch touchZero = Input.GetTouch(0);
      Touch touchOne = Input.GetTouch(1);

      Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
      Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

      float angle = Vector2.Angle(touchZero.deltaPosition, touchOne.deltaPosition);

      if (angle < 30)
      {

        float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
        float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

        float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

        if (camera)
        {
          // Moves opposite to the first finger's motion, in the transform's local space: a 10 px
          // drag to the right moves it 0.5 units left at speed 0.05.
          camera.Translate(-touchZero.deltaPosition * orthoPanSpeed);
        }
      }
    }
  }
}
