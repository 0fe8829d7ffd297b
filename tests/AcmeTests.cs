/*
 * Drives Activation.Verify on the test thread while Dialogs answers each modal window in turn and
 * records its text. The per-user settings key is deleted before and after every test, so a test
 * starts either from nothing saved or from what Save writes. Answer closes a window with a fixed
 * result, and Enter fills in the customer dialog. The tests check the order of windows, the return
 * value (0 refused, 1 activated) and what ends up saved, and check that LicenseKey refuses keys
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// Runs Acme.Activation.Verify as the example calls it, answering its dialogs, with the customer
/// settings saved where ProductStrings says. No test makes or holds a valid key.
/// </summary>
public sealed class AcmeTests : IDisposable
{
    /// <summary>
    /// Made only of hexadecimal digits and dashes, so it passes the format checks, yet it is not a
    /// valid key here and must be refused without throwing.
    /// </summary>
    const string WrongKey = "0123-4567-89AB-CDEF-0123";

    public AcmeTests()
    {
        // Dispose is called from the constructor to clear settings left by an earlier run. Its
        // false argument keeps a missing key from throwing.
        Dispose();
    }

    public void Dispose()
    {
        Registry.CurrentUser.DeleteSubKeyTree(ProductStrings.RegistryKeyPath, false);
    }

    static Func<Form, DialogResult> Answer(DialogResult result)
    {
        return form => result;
    }

    /// <summary>Fills in the customer dialog and clicks its OK button.</summary>
    static Func<Form, DialogResult> Enter(string name, string key)
    {
        return form =>
        {
            // The name box ends up saved as CompanyName and the organization box as LicenseeName,
            // the key, as the assertions below read them back.
            form.Controls.Find("_nameBox", true)[0].Text = name;
            form.Controls.Find("_organizationBox", true)[0].Text = key;
            ((Button)form.AcceptButton).PerformClick();
            return DialogResult.OK;
        };
    }

    static uint Verify(out List<string> seen, params Func<Form, DialogResult>[] answers)
    {
        using (var dialogs = new Dialogs(answers))
        {
            uint result = Acme.Activation.Verify();
            seen = dialogs.Seen;
            return result;
        }
    }

    static void Save(string name, string key)
    {
        using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(ProductStrings.RegistryKeyPath))
        {
            settings.SetValue("CompanyName", name);
            settings.SetValue("LicenseeName", key);
        }
    }

    [Fact]
    public void WithNoSavedSettingsTheEnteredKeyIsRefusedAndKept()
    {
        List<string> seen;
        // Trace: OK on the prompt; an empty key is refused and its notice answered OK; the wrong
        // key is refused too, and Cancel ends the loop. That makes five windows and a result of 0.
        // SaveSettings runs before the notice, so the last entry stays saved.
        uint result = Verify(out seen, Answer(DialogResult.OK), Enter("Jane Doe", ""), Answer(DialogResult.OK),
            Enter("Jane Doe", WrongKey), Answer(DialogResult.Cancel));

        Assert.Equal(0u, result);
        Assert.Equal(new[] { "I have a Code", "Please enter your name", "IMPORTANT NOTICE", "Please enter your name", "IMPORTANT NOTICE" },
            seen.Select(text => new[] { "IMPORTANT NOTICE", "Please enter your name", "I have a Code" }.First(text.Contains)));
        using (RegistryKey settings = Registry.CurrentUser.OpenSubKey(ProductStrings.RegistryKeyPath))
        {
            Assert.Equal("Jane Doe", settings.GetValue("CompanyName"));
            Assert.Equal(WrongKey, settings.GetValue("LicenseeName"));
        }

        // On a second run the saved wrong key is refused again, so the prompt opens and the
        // customer dialog comes next (seen[1]), pre-filled from the saved settings.
        Assert.Equal(0u, Verify(out seen, Answer(DialogResult.OK), Answer(DialogResult.Cancel)));
        Assert.Contains(WrongKey, seen[1]);
    }

    [Theory]
    [InlineData("ZZZZ-ZZZZ-ZZZZ-ZZZZ-ZZZZ")]
    [InlineData(WrongKey)]
    public void ASavedKeyThatIsMalformedOrOfAnotherMachineIsRefused(string key)
    {
        Save("Jane Doe", key);
        List<string> seen;

        // A non-hexadecimal key raises FormatException inside IsActivated, which returns false.
        // Both keys therefore end at the prompt rather than in an exception.
        Assert.Equal(0u, Verify(out seen, Answer(DialogResult.OK), Answer(DialogResult.Cancel)));
        Assert.Contains("I have a Code", seen[0]);
    }

    [Fact]
    public void NoThanksWithoutTheLicenceManagerInstalledSaysSo()
    {
        List<string> seen;

        // Cancel on the prompt takes the No Thanks path. Here the second window says the install
        // information is missing, and Verify still returns 0.
        Assert.Equal(0u, Verify(out seen, Answer(DialogResult.Cancel), Answer(DialogResult.OK)));
        Assert.Contains("install information. \nThe installation seems to be corrupt.", seen[1]);
    }

    [Theory]
    [InlineData("0123-4567-89AB")]
    [InlineData(WrongKey)]
    public void IsKeyValidRefusesAShortKeyOrAnotherUsersChecksum(string text)
    {
        LicenseKey key = new LicenseKey();
        key.UserId = "Jane Doe"; key.VolumeSerial = "1-234-5678"; key.KeyText = text;

        // Both cases return false instead of throwing: one key is short, the other is well formed
        // but not valid for this user and volume serial.
        Assert.False(key.IsKeyValid());
    }
}
