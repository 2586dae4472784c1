/*
 * Nine shape kinds; Box is zero and so the default.
 */
namespace LANROLIA.MobileClient.Helpers
{
    public enum ShapeType
    {
        Box,
        Circle,
        CircleIndicator,
        Oval,
        Star,
        Triangle,
        Diamond,
        Heart,
        Path
    }
}
