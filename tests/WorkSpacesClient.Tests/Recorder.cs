using System.Reflection;

namespace WorkSpacesClient.Tests
{
    /// <summary>A call made through a recorded interface; it reads as "Name(arg,...)".</summary>
    public record Call(string Name, object[] Args)
    {
        /// <summary>
        /// Null arguments print as "Name()".
        /// </summary>
        public override string ToString() => $"{Name}({string.Join(",", Args ?? Array.Empty<object>())})";
    }

    /// <summary>
    /// Records the calls made through an interface and answers each with <see cref="Answer"/>; unanswered, a call
    /// returns a completed task or the default value.
    /// </summary>
    public class Recorder : DispatchProxy
    {
        /// <summary>
        /// The private setter lets Create&lt;T&gt;(calls) swap in a list owned by the caller;
        /// several proxies can then record into one list.
        /// </summary>
        public List<Call> Calls { get; private set; } = new List<Call>();

        public Func<string, object[], object> Answer { get; set; } = (_, _) => null;

        /// <summary>An object of the interface that adds its calls to <paramref name="calls"/>.</summary>
        public static T Create<T>(List<Call> calls) where T : class
        {
            var (proxy, recorder) = Create<T>();
            recorder.Calls = calls;
            return proxy;
        }

        public static (T Proxy, Recorder Recorder) Create<T>(Func<string, object[], object> answer = null)
        {
            var proxy = Create<T, Recorder>();
            // DispatchProxy.Create returns an instance of the Recorder subclass, so this cast
            // reaches its Calls and Answer.
            var recorder = (Recorder)(object)proxy;
            recorder.Answer = answer ?? recorder.Answer;
            return (proxy, recorder);
        }

        /// <summary>The calls of one method, as they read.</summary>
        public string[] Named(string name)
        {
            // Calls may arrive from several threads; every reader and writer locks the same list.
            lock (Calls)
            {
                return Calls.Where(c => c.Name == name).Select(c => c.ToString()).ToArray();
            }
        }

        /// <summary>The arguments of the last call of one method (null if it was not called).</summary>
        public object[] Last(string name)
        {
            lock (Calls)
            {
                return Calls.LastOrDefault(c => c.Name == name)?.Args;
            }
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            lock (Calls)
            {
                Calls.Add(new Call(targetMethod.Name, args));
            }
            var answer = Answer(targetMethod.Name, args);
            var type = targetMethod.ReturnType;
            // Any non-null answer is returned as it is. For a void method the proxy discards
            // whatever is returned.
            if (answer != null || type == typeof(void))
            {
                return answer;
            }
            if (type == typeof(Task))
            {
                return Task.CompletedTask;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var resultType = type.GetGenericArguments()[0];
                // A Task<T> method gets a completed task of T's default: Task<int> yields 0,
                // Task<string> yields null.
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(resultType)
                    .Invoke(null, new[] { resultType.IsValueType ? Activator.CreateInstance(resultType) : null });
            }
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
