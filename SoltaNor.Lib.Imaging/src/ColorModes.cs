/*
 * Names two channel orders, RGB and BGR, and is visible only inside this assembly.
 */
namespace SoltaNor.Lib.Imaging {
    enum ColorModes {
        RGB,
        BGR
    }
}
