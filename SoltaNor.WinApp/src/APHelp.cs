/*
 * Opens a standalone help window: it loads only the guicore settings group, builds the help form
 * from that storage, registers it as the main form and shows it.
 */
using System.Collections.Generic;

namespace SoltaNor.WinApp
{
    class APHelp : ApplicationPart
    {
        private HelpForm HelpForm { get; set; }

        public APHelp(ApplicationContext appContext) : base(appContext)
        {            
        }

        public override IEnumerable<InitializationStep> GetInitializationSteps()
        {
            yield return new InitializationStep(LoadSettings);
            yield return new InitializationStep(ShowHelpForm);
        }

        private void LoadSettings()
        {
            SettingsManager.RegisterGroup("guicore");
            SettingsManager.ReadAllGroups();
        }

        private void ShowHelpForm()
        {
            HelpForm = new HelpForm(SettingsManager.GetStorage("guicore"));
            RegisterMainForm(HelpForm);
            HelpForm.Show();
        }
    }
}
