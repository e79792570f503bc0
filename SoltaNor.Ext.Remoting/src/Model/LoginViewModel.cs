/*
 * Login view model that adds only a settable ReturnUrl to the base.
 */
namespace SoltaNor.Ext.Remoting.Model
{
    internal class LoginViewModel : ViewModelBase
    {
        public LoginViewModel(ICurrentUser currentUser) : base(currentUser) { }

        public string ReturnUrl { get; set; }
    }
}
