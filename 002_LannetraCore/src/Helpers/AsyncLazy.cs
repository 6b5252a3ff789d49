/*
 * Delays a value until it is first awaited. The first await starts the factory through Task.Run,
 * and later awaits share that same task and its result.
 */
using System;
using System.Threading.Tasks;

namespace Lannetra.Core.Helpers
{
    public class AsyncLazy<T> : Lazy<Task<T>>
    {
        readonly Lazy<Task<T>> instance;

        public AsyncLazy(Func<T> factory)
        {
            instance = new Lazy<Task<T>>(() => Task.Run(factory));
        }

        public AsyncLazy(Func<Task<T>> factory)
        {
            instance = new Lazy<Task<T>>(() => Task.Run(factory));
        }

        public System.Runtime.CompilerServices.TaskAwaiter<T> GetAwaiter() { return instance.Value.GetAwaiter(); }
    }
}
