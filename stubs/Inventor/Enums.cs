// Stand-in for the CAD host's COM API (namespace Inventor): the drawing-view enums that publish
// settings store (by member name in their XML).
namespace Inventor
{
    public enum DrawingViewStyleEnum
    {
        kHiddenLineRemovedDrawingViewStyle = 1
    }

    public enum ViewOrientationTypeEnum
    {
        kFrontViewOrientation = 1
    }
}
