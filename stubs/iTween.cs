// Stand-in for the iTween tweening script: MoveBy, MoveTo and ScaleTo over the simulated frames,
// with the keys the game passes (amount, position, scale, time, speed, delay, easetype,
// oncomplete). Every ease moves linearly; at the end the target stands exactly where it was sent
// and oncomplete is sent to it by name.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear, easeOutElastic
    }

    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            hash[args[i]] = args[i + 1];
        }
        return hash;
    }

    public static void MoveBy(GameObject target, Hashtable args)
    {
        Launch(target, args, () => target.transform.position, v => target.transform.position = v, from => from + (Vector3)args["amount"]);
    }

    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        MoveTo(target, Hash("position", position, "time", time));
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, () => target.transform.position, v => target.transform.position = v, from => (Vector3)args["position"]);
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, args, () => target.transform.localScale, v => target.transform.localScale = v, from => (Vector3)args["scale"]);
    }

    private static void Launch(GameObject target, Hashtable args, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end)
    {
        var tween = target.AddComponent<iTween>();
        tween.StartCoroutine(tween.Run(target, args, get, set, end));
    }

    private static float Number(Hashtable args, string key)
    {
        return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : 0f;
    }

    private IEnumerator Run(GameObject target, Hashtable args, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end)
    {
        if (Number(args, "delay") > 0) yield return new WaitForSeconds(Number(args, "delay"));
        var from = get();
        var to = end(from);
        var time = args.ContainsKey("time") ? Number(args, "time") : (args.ContainsKey("speed") ? (to - from).magnitude / Number(args, "speed") : 1f);
        var start = PlayerLoop.now;
        while (PlayerLoop.now < start + time)
        {
            set(Vector3.Lerp(from, to, (float)((PlayerLoop.now - start) / time)));
            yield return null;
        }
        set(to);
        Destroy(this);
        if (args.ContainsKey("oncomplete")) target.SendMessage((string)args["oncomplete"]);
    }
}
