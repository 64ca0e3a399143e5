using System.Reflection;

namespace WorkSpacesClient.Tests.Highlander
{
    /// <summary>Records the calls made on an interface and answers them through <see cref="Answer"/> (default values otherwise).</summary>
    public class Recorder : DispatchProxy
    {
        public List<string> Calls { get; } = new List<string>();

        public Func<string, object[], object> Answer { get; set; } = (_, _) => null;

        public static (T Proxy, Recorder Recorder) Create<T>(Func<string, object[], object> answer = null)
        {
            var proxy = DispatchProxy.Create<T, Recorder>();
            var recorder = (Recorder)(object)proxy;
            recorder.Answer = answer ?? recorder.Answer;
            return (proxy, recorder);
        }

        public string[] Named(string name)
        {
            lock (Calls)
            {
                return Calls.Where(c => c.StartsWith(name + "(", StringComparison.Ordinal)).ToArray();
            }
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            lock (Calls)
            {
                Calls.Add($"{method.Name}({string.Join(",", args ?? Array.Empty<object>())})");
            }

            return Answer(method.Name, args)
                ?? (method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null);
        }
    }
}
