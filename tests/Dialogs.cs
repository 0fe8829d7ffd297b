using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Answers the modal windows that the code under test opens on this thread: each window's text
/// (its title and the text of its controls) is recorded, and it is closed with the next answer.
/// </summary>
sealed class Dialogs : IDisposable
{
    public readonly List<string> Seen = new List<string>();
    readonly Queue<Func<Form, DialogResult>> answers = new Queue<Func<Form, DialogResult>>();
    readonly Timer timer = new Timer { Interval = 50 };

    public Dialogs(params DialogResult[] results) : this(results.Select(r => (Func<Form, DialogResult>)(f => r)).ToArray()) { }

    public Dialogs(Func<Form, DialogResult>[] results)
    {
        foreach (var r in results)
            answers.Enqueue(r);
        timer.Tick += delegate
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!form.Modal || form.DialogResult != DialogResult.None)
                    continue;
                Seen.Add(form.Text + "\n" + TextOf(form));
                form.DialogResult = answers.Count > 0 ? answers.Dequeue()(form) : DialogResult.Cancel;
            }
        };
        timer.Start();
    }

    static string TextOf(Control control)
    {
        // Mono's message box paints its text rather than holding it in a control.
        FieldInfo message = control.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
        if (message != null)
            return (string)message.GetValue(control);
        return string.Join("\n", control.Controls.Cast<Control>().Select(c => c.Text + TextOf(c)));
    }

    public void Dispose()
    {
        timer.Dispose();
    }
}
