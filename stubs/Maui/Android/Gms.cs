// Stand-in for the Google Play services Tasks binding (Xamarin.GooglePlayServices.Tasks) that MainActivity calls.
// A task that has already succeeded, its success listeners, and awaiting it.
using System.Runtime.CompilerServices;

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public class Task : Java.Lang.Object
    {
        internal Task(Java.Lang.Object result) => Result = result;

        public Java.Lang.Object Result { get; }

        /// <summary>The task has succeeded already: the listener hears its result at once (on the calling thread, the
        /// stand-in's main thread).</summary>
        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            listener.OnSuccess(Result);
            return this;
        }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task) =>
            System.Threading.Tasks.Task.FromResult(task.Result).GetAwaiter();
    }
}
