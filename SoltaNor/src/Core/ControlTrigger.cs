namespace SoltaNor.Core
{
    /// <summary>
    /// This class is used for Control InPorts.
    /// </summary>
    ///<remarks>This class has no members to show no functionality. The 
    ///only available instance is the static <see cref="Instance"/>.</remarks>
    public class ControlTrigger
    {

        #region Singleton implementation
        /// <summary>
        /// The private constructor makes Instance the only object of this type.
        /// </summary>
        private ControlTrigger()
        {
        }
        public static ControlTrigger Instance
        {
            get { return singleton; }
        }
        /// <summary>
        /// This is created during type initialization, so Instance is never null.
        /// </summary>
        private static readonly ControlTrigger singleton = new ControlTrigger();
        #endregion
    }
}
