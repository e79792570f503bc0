/*
 * Holds a caption that is set at construction and cannot be changed from outside.
 */
namespace SoltaNor.Core
{
    public class CustomNodeFactoryVariation
    {
        public string Caption { get; private set; }

        public CustomNodeFactoryVariation(string caption)
        {
            Caption = caption;
        }
    }
}
