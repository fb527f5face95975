/*
 * Entry point that starts the Avalonia App with platform detection, ReactiveUI and a classic
 * desktop lifetime.
 */
using System;
using Avalonia;
using Avalonia.ReactiveUI;

namespace BDInfo
{
    public class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            AppBuilder.Configure<App>().UsePlatformDetect().UseReactiveUI().StartWithClassicDesktopLifetime(args);
        }
    }
}
