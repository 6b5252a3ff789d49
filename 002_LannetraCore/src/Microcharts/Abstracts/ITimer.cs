/*
 * Declares a timer with one Start method taking an interval and a bool-returning step callback.
 */
using System;

namespace Microcharts.Abstracts
{
    public interface ITimer
    {
        void Start(TimeSpan interval, Func<bool> step);
    }
}
