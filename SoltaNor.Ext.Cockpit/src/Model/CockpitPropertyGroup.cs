namespace SoltaNor.Ext.Cockpit.Model
{
    /// <summary>
    /// Sort indexes of the properties every cockpit element has: the controller group (name)
    /// first, then the view group (sortIndex). AutoPublish uses 1, element settings 10 and up.
    /// </summary>
    public static class CockpitPropertyGroup
    {
        public const int Controller = 0;
        public const int View = 2;
    }
}
