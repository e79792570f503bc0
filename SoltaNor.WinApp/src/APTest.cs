/*
 * Application part for test runs that ApplicationContext selects when StartupTest is set. Its two
 * steps run in order: the first registers and reads the "guicore" settings group, and the second
 * builds a TestForm from the startup paths and that group's storage, passes it to RegisterMainForm
 * and shows it. The order matters because the form receives the group's storage.
 */
using System.Collections.Generic;
using System.Windows.Forms;

#region Run Main Test

namespace SoltaNor.WinApp
{
    #region Main class
    /// <summary>
    /// Class for loading and testing classes. Mainly for the class MainForm
    /// </summary>
    internal class APTest : ApplicationPart
    {
        #region Properties and Fields

        private TestForm TestForm { get; set; }

        #endregion

        public APTest(ApplicationContext appContext)
            : base(appContext)
        {
        }

        public override IEnumerable<InitializationStep> GetInitializationSteps()
        {
            yield return new InitializationStep(LoadSettings);
            yield return new InitializationStep(ShowTestForm);
        }

        #region Test Steps

        private void LoadSettings()
        {
            SettingsManager.RegisterGroup("guicore");
            SettingsManager.ReadAllGroups();
        }

        private void ShowTestForm()
        {
            TestForm = new TestForm(
                StartupSettings.SystemPath,
                StartupSettings.WorkspacePath,
                SettingsManager.GetStorage("guicore"));
            // The form is registered before it is shown, so it counts as the main form before any
            // user interaction.
            RegisterMainForm(TestForm);
            TestForm.Show();
        }

        #endregion
    }
    #endregion
}
#endregion
