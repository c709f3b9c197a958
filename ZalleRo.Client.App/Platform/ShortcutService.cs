/*
 * Creates two Windows shortcuts, one on the Desktop and one in the Start Menu Programs folder,
 * both pointing at the launcher executable. CreateShortcuts resolves the launcher path, uses its
 * folder as the working directory, and writes each link through CreateShortcut. Any exception is
 * turned into a failed Result that carries the exception message instead of being thrown to the
 * caller.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Velopack.Locators;

namespace ZalleRo.Client.App.Platform;

/// <summary>First-run helpers that add a Desktop and Start Menu shortcut to the launcher.</summary>
public static class ShortcutService
{
    private const string ShortcutName = "ZalleRo.lnk";

    public readonly record struct Result(bool Success, string Message);

    /// <summary>Creates a Desktop shortcut and a Start Menu shortcut pointing at the launcher.</summary>
    public static Result CreateShortcuts()
    {
        try
        {
            var launcher = ResolveLauncher();
            // GetDirectoryName returns null for a root path, in which case the app's base
            // directory serves as the working directory.
            var workingDir = Path.GetDirectoryName(launcher) ?? AppContext.BaseDirectory;
            var desktopLink = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), ShortcutName);
            var startLink = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), ShortcutName);

            // The Desktop link is written first, so if it throws, the Start Menu link is not
            // attempted; if the Start Menu link throws, the Desktop link already exists.
            CreateShortcut(desktopLink, launcher, workingDir);
            CreateShortcut(startLink, launcher, workingDir);
            return new Result(true, "Added Desktop and Start Menu shortcuts.");
        }
        catch (Exception ex)
        {
            return new Result(false, "Could not create shortcuts: " + ex.Message);
        }
    }

    private static string ResolveLauncher()
    {
        try
        {
            // Under Velopack the launcher is taken to be the root app directory plus AppId and
            // ".exe", and it is used only if that file exists; any locator error falls through to
            // the process path.
            if (VelopackLocator.IsCurrentSet)
            {
                var locator = VelopackLocator.Current;
                var root = locator.RootAppDir;
                var appId = locator.AppId;
                if (!string.IsNullOrWhiteSpace(root) && !string.IsNullOrWhiteSpace(appId))
                {
                    var candidate = Path.Combine(root, appId + ".exe");
                    if (File.Exists(candidate)) return candidate;
                }
            }
        }
        catch
        {
            // fall through to process path
        }

        // Otherwise the running process's own executable is used, and if no main module is
        // available, a fixed file name in the base directory.
        return Process.GetCurrentProcess().MainModule?.FileName ?? Path.Combine(AppContext.BaseDirectory, "ZalleRo.Client.App.exe");
    }

    // Uses the WScript.Shell COM object so we don't take a dependency on an IWshRuntimeLibrary
    // interop.
    private static void CreateShortcut(string linkPath, string target, string workingDir)
    {
        var shell = Type.GetTypeFromProgID("WScript.Shell")
                    ?? throw new InvalidOperationException("WScript.Shell is unavailable.");
        dynamic shellInstance = Activator.CreateInstance(shell)!;
        try
        {
            dynamic link = shellInstance.CreateShortcut(linkPath);
            link.TargetPath = target;
            link.WorkingDirectory = workingDir;
            // The ",0" suffix selects the first icon resource inside the target executable.
            link.IconLocation = target + ",0";
            link.Description = "ZalleRo";
            link.Save();
        }
        finally
        {
            // This runs even when creating or saving the link throws, so the shell object is
            // released in every case.
            Marshal.FinalReleaseComObject(shellInstance);
        }
    }
}
