// Stand-in for the Unity engine's Android bridge. The activity ("currentActivity") is the phone's
// native side and the keyboard: a plain stand-in that reports each call it receives. The native
// side's answers are delivered by the driver with SendMessage to the "CommonInformation" object.
using System.Linq;
using UnityEngine.Driver;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        protected readonly string className;

        public AndroidJavaObject(string className) { this.className = className; }

        public void Call(string methodName, params object[] args)
        {
            Engine.Report("native " + methodName + (args.Length == 0 ? string.Empty : " " + string.Join(" ", args.Select(a => a.ToString()))));
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public T GetStatic<T>(string fieldName)
        {
            return (T)(object)new AndroidJavaObject(className + "." + fieldName);
        }
    }
}
