// Stand-in for Unity's AndroidJavaObject / AndroidJavaClass (calls into the phone's Java side,
// e.g. the local-notification plugin). Off the phone they do nothing and return default;
// CallStatic logs "[android] <class>.<method>".
namespace UnityEngine
{
    public class AndroidJavaObject
    {
        readonly string className;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public void Call(string methodName, params object[] args) { }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) => default;
        public FieldType Get<FieldType>(string fieldName) => default;
        public FieldType GetStatic<FieldType>(string fieldName) => default;

        public void CallStatic(string methodName, params object[] args)
        {
            Debug.Log("[android] " + className + "." + methodName);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            Debug.Log("[android] " + className + "." + methodName);
            return default;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
