/*
 * Shows and spins a MAUI ActivityIndicator while an async delegate runs, then hides and stops it
 * whether the delegate completes or throws.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace LansaVo
{
    public static class ActivityIndicatorExtensions
    {
        public static async Task ShowUntilDone(
            this ActivityIndicator indicator,
            Func<Task> work)
        {
            indicator.IsVisible = true;
            indicator.IsRunning = true;
            try
            {
                // Exceptions from work still reach the caller, after the finally block resets the
                // indicator.
                await work();
            }
            finally
            {
                indicator.IsVisible = false;
                indicator.IsRunning = false;
            }
        }
    }
}
