/*
 * Helpers shared by the tests: reflection access to non-public fields and methods, writing mailbox
 * outline files, opening the main window, closing message boxes while collecting their texts,
 * searching a tree, and running a process to capture its output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using MainForm = meltaVia.meltaVia;

// The windows share one display and one set of temp files: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Support
{
    /// <summary>
    /// Lets Field and Call reach members of any visibility, static or instance.
    /// </summary>
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    public static string SamplePst => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.pst");

    /// <summary>
    /// Reads a field by name; an unknown name gives a null FieldInfo and so a
    /// NullReferenceException.
    /// </summary>
    public static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, Any).GetValue(target);

    /// <summary>
    /// A Type target calls a static method with a null instance; any other target calls an instance
    /// method. Rethrowing the inner exception lets Assert.Throws see the method's own exception
    /// type rather than TargetInvocationException.
    /// </summary>
    public static object Call(object target, string name, params object[] args)
    {
        try
        {
            return (target as Type ?? target.GetType()).GetMethod(name, Any).Invoke(target is Type ? null : target, args);
        }
        catch (TargetInvocationException e)
        {
            throw e.InnerException;
        }
    }

    /// <summary>Writes a mailbox outline (the folders given) to a new file.</summary>
    public static string Outline(string folders)
    {
        string path = Path.Combine(Path.GetTempPath(), "outline" + Guid.NewGuid().ToString("N") + ".pst");
        // Single quotes become double quotes, so outlines can be written inside verbatim strings.
        // The folders are wrapped in a pst root element.
        File.WriteAllText(path, "<pst>" + folders.Replace('\'', '"') + "</pst>");
        return path;
    }

    /// <summary>The main window, shown and loaded, with the mailbox files added as Add File adds them.</summary>
    public static MainForm Open(params string[] files)
    {
        var form = new MainForm();
        form.Show();
        // Lets the shown window handle its pending messages before files are added.
        Application.DoEvents();
        if (files.Length > 0)
            Call(form, "OpenSourceFiles", new object[] { files });
        return form;
    }

    /// <summary>Runs the action, closing each message box that it shows; returns the boxes' texts.</summary>
    public static List<string> Messages(Action action)
    {
        var boxes = new List<Form>();
        // On each idle, every message box not yet seen is recorded and closed through BeginInvoke,
        // so the close runs after this handler returns. The lock guards the shared list.
        EventHandler close = delegate
        {
            lock (boxes)
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && !boxes.Contains(f)).ToList())
                {
                    boxes.Add(box);
                    box.BeginInvoke(new MethodInvoker(box.Close));
                }
            }
        };
        Application.Idle += close;
        try
        {
            action();
        }
        finally
        {
            // The handler is removed even when the action throws, so later tests are not affected.
            Application.Idle -= close;
        }
        // Texts are read from each box's non-public msgbox_text field, in the order the boxes were
        // seen.
        return boxes.Select(box => Field<string>(box, "msgbox_text")).ToList();
    }

    public static TreeNode Find(TreeNodeCollection nodes, string text)
    {
        foreach (TreeNode node in nodes)
        {
            // Depth-first, parent before children: returns the first node whose text matches, or
            // null when none does.
            TreeNode found = node.Text == text ? node : Find(node.Nodes, text);
            if (found != null)
                return found;
        }
        return null;
    }

    public static string Run(string file, string arguments)
    {
        // Standard output is redirected so it can be read. Reading all of it before WaitForExit
        // keeps a full pipe from blocking the child.
        var start = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
        using (Process process = Process.Start(start))
        {
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }
    }
}
