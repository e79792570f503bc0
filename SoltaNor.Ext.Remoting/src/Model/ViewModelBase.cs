/*
 * Shared view model base that reads the server base path and current time. Its login state and
 * user name come from the user passed in, and a null user counts as logged out.
 */
using System;

namespace SoltaNor.Ext.Remoting.Model
{
    public abstract class ViewModelBase
    {
        protected ViewModelBase(ICurrentUser currentUser)
        {
            CurrentUser = currentUser;
        }

        public string BasePath => NancyServerContext.Instance.ServerBasePath;

        /// <summary>
        /// Read again on each access, in local time.
        /// </summary>
        public DateTime Date => DateTime.Now;

        public virtual string MyPath => null;

        public bool Exists => true;        

        /// <summary>
        /// False for a null user, so no view has to check for null itself.
        /// </summary>
        public bool IsLoggedIn => CurrentUser != null && CurrentUser.IsLoggedOn;
        
        public string UserName => CurrentUser == null ? null : CurrentUser.UserName;

        public ICurrentUser CurrentUser { get; private set; }
    }
}
