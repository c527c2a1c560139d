// Stand-in for the iTween animation library: MoveTo moves the object at once and then calls its
// oncomplete method through SendMessage; punches leave the object as it was (a punch returns to
// where it started). Nothing is animated over time.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	/// <summary>Pairs of name and value, as iTween's own Hash.</summary>
	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Vector3 position, float time)
	{
		MoveTo(target, Hash("position", position, "time", time));
	}

	/// <summary>Reads position (or x, y, z) and islocal, moves there, then sends oncomplete to
	/// oncompletetarget (or the moved object) with oncompleteparams.</summary>
	public static void MoveTo(GameObject target, Hashtable args)
	{
		bool local = args.ContainsKey("islocal") && (bool)args["islocal"];
		Vector3 p = local ? target.transform.localPosition : target.transform.position;
		if (args.ContainsKey("position"))
		{
			object v = args["position"];
			p = v is Transform t ? (local ? t.localPosition : t.position) : (Vector3)v;
		}
		if (args.ContainsKey("x")) p.x = System.Convert.ToSingle(args["x"]);
		if (args.ContainsKey("y")) p.y = System.Convert.ToSingle(args["y"]);
		if (args.ContainsKey("z")) p.z = System.Convert.ToSingle(args["z"]);
		if (local) target.transform.localPosition = p; else target.transform.position = p;
		Complete(target, args);
	}

	static void Complete(GameObject target, Hashtable args)
	{
		if (!args.ContainsKey("oncomplete")) return;
		GameObject receiver = args.ContainsKey("oncompletetarget") ? (GameObject)args["oncompletetarget"] : target;
		receiver.SendMessage((string)args["oncomplete"], args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
	}

	public static void PunchScale(GameObject target, Vector3 amount, float time) { }
	public static void PunchPosition(GameObject target, Vector3 amount, float time) { }
	public static void Stop(GameObject target) { }
}
