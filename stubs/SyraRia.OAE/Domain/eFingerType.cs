// Stand-in for the sensor SDK's finger enumeration (stubs/SyraRia.OAE): one value per finger,
// with every spelling the product's files use as an alias of that value.
namespace SyraRia.OAE.Domain
{
    public enum eFingerType
    {
        eNone = 0, none = 0, NONE = 0, AllFingers = 0, _undefined = 0,
        RightIndex = 1, rightIndex = 1, RIndex = 1, RIGHT_INDEX_FINGER = 1,
        RightMiddle = 2, rightMiddle = 2, RMiddle = 2, RIGHT_MIDDLE_FINGER = 2,
        RightRing = 3, rightRing = 3, RRing = 3, RIGHT_RING_FINGER = 3,
        RightLittle = 4, rightPinky = 4, RPinkie = 4, RIGHT_LITTLE_FINGER = 4,
        RightThumb = 5, rightThumb = 5, RThumb = 5, RIGHT_THUMB = 5,
        LeftIndex = 6, leftIndex = 6, LIndex = 6, LEFT_INDEX_FINGER = 6,
        LeftMiddle = 7, leftMiddle = 7, LMiddle = 7, LEFT_MIDDLE_FINGER = 7,
        LeftRing = 8, leftRing = 8, LRing = 8, LEFT_RING_FINGER = 8,
        LeftLittle = 9, leftPinky = 9, LPinkie = 9, LEFT_LITTLE_FINGER = 9,
        LeftThumb = 10, leftThumb = 10, LThumb = 10, LEFT_THUMB = 10
    }
}
