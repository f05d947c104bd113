/*
 * Reports exceptions only by showing alert dialogs on the main thread; the two-argument overload
 * also shows a file name, a function name and a line number taken by splitting strings.
 */
namespace Lornezo.Engines;

public static class Logs
{

    public static void LogException(Exception ex)
    {

        // The returned task is not awaited, so the method returns before the alert appears.
        MainThread.InvokeOnMainThreadAsync(async () => await Shell.Current.DisplayAlert("Exception", ex.Message, "Tamam"));
    }

    public static void LogException(string str, Exception ex)
    {
        // For str "Page+<Load>b__0", splitted[0] is "Page" and s0 below becomes "Load"; without a
        // '+' only the file part is shown.
        string[] splitted = str.Split('+');
        // The line number is left empty when the stack trace has no line info, or when the
        // exception was never thrown.
        string[] lines = ex.StackTrace?.Split(":line ") ?? new string[0];
        // lines[1] holds everything after the first ":line ", so with several frames it also
        // carries the rest of the trace.
        string s1 = lines.Length > 1 ? lines[1] : "";

        if (splitted.Length > 1)
        {

            string s0 = splitted[1].Split(">")[0].Replace("<", "");


            MainThread.InvokeOnMainThreadAsync(async () => await Shell.Current.DisplayAlert("Exception", "File : " + splitted[0] + "\n\nFunction : " + s0 + " #" + s1 + "\n\n" + ex.Message + "\n\n", "Ok"));
        }
        else
        {
            MainThread.InvokeOnMainThreadAsync(async () => await Shell.Current.DisplayAlert("Exception", "File : " + splitted[0] + "#" + s1 + "\n\n" + ex.Message + "\n\n", "Ok"));

        }
    }
}
