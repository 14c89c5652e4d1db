using System;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tallatra.SAOT.Tests
{
    /// <summary>
    /// The function class T that the tests host.
    /// </summary>
    public class Calculator
    {
        public static int Add(int a, int b)
        {
            return a + b;
        }
    }

    public static class Pump
    {
        /// <summary>
        /// Pumps this thread's window messages, for MessageDistributor's timer, until the
        /// condition holds or the time is out.
        /// </summary>
        public static bool Until(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
