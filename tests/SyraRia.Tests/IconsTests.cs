/*
 * Exercises the quick-launch store behind QuickLaunchModule's single instance. Icons are converted
 * to finger-bound items and back, looked up per user, domain and finger, removed, and moved off a
 * finger. Each test uses its own user name, so items stored by one test never show up in another's
 * lookups.
 */
using System.Collections.Generic;
using SyraRia.Icons;
using SyraRia.OAE.Domain;
using Xunit;

namespace SyraRia.Tests
{
    /// <summary>
    /// The shared "env" collection keeps these tests from running in parallel with the other
    /// classes that set the same environment variables and write the same data files.
    /// </summary>
    [Collection("env")]
    public class IconsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so Init runs before every test and the data
        /// folders exist before the singleton touches them.
        /// </summary>
        public IconsTests()
        {
            TestEnvironment.Init();
        }

        [Fact]
        public void QuickLaunchItemOfFingerIsStoredReadAndConvertedBack()
        {
            QuickLaunchModule ql = QuickLaunchModule.GetInstance();
            QLIcon icon = new QLIcon { QLIconLaunchPath = @"C:\Tools\app.exe", QLIconTip = "App", QLIconType = eQLIconType.LocalType };
            ql.AddQLDataForUser("IconUser", "Dom", ql.ConvertQLIcon2QLData(icon, eFingerType.LeftRing, eQLIconDataBaseType.LocalItem));

            List<QLData> items;
            // User and domain are given in a different case than when the item was stored, and the
            // item must still be found.
            ql.GetQLDataForUser("iconuser", "DOM", eFingerType.LeftRing, out items);
            Assert.Single(items);
            Assert.Equal(@"C:\Tools\app.exe", items[0].QLIconLaunchPath);
            Assert.Equal(eQLIconDataBaseType.LocalItem, items[0].QLDataBaseType);

            eFingerType finger;
            eQLIconDataBaseType type;
            QLIcon back = ql.ConvertQLData2QLIcon(items[0], out finger, out type);
            Assert.Equal(eFingerType.LeftRing, finger);
            Assert.Equal(eQLIconDataBaseType.LocalItem, type);
            Assert.Equal("App", back.QLIconTip);

            // A lookup on another finger of the same user must not return the LeftRing item.
            ql.GetQLDataForUser("IconUser", "Dom", eFingerType.RightThumb, out items);
            Assert.Empty(items);
            // An unknown user gets an empty list, not null.
            ql.GetQLDataForUser("Nobody", "Dom", eFingerType.LeftRing, out items);
            Assert.NotNull(items);
            Assert.Empty(items);
        }

        [Fact]
        public void ItemsLeaveTheirFingerWhenRemovedOrMovedBackToIcons()
        {
            QuickLaunchModule ql = QuickLaunchModule.GetInstance();
            QLData site = new QLData { QLIconLaunchPath = "http://example.com/", QLFinger = eFingerType.RightIndex, QLDataBaseType = eQLIconDataBaseType.WebSite };
            QLData lockItem = new QLData { QLIconLaunchPath = "Lock", QLFinger = eFingerType.LeftThumb, QLDataBaseType = eQLIconDataBaseType.Desktop };
            ql.AddQLDataForUser("MoveUser", "Dom", site);
            // Adding the same item twice and removing it once must leave none of it, so the second
            // remove reports false.
            ql.AddQLDataForUser("MoveUser", "Dom", site);
            ql.AddQLDataForUser("MoveUser", "Dom", lockItem);

            Assert.True(ql.RemoveQLDataForUser("MoveUser", "Dom", site));
            Assert.False(ql.RemoveQLDataForUser("MoveUser", "Dom", site));

            // Takes every item off the listed fingers; the LeftThumb lookup then comes back empty.
            ql.RemoveQLData2QLIcon("MoveUser", "Dom", new List<eFingerType> { eFingerType.LeftThumb });
            List<QLData> items;
            ql.GetQLDataForUser("MoveUser", "Dom", eFingerType.LeftThumb, out items);
            Assert.Empty(items);
        }
    }
}
