/*
 * Tests the settings store Registry by writing values and reading them back through a new
 * instance. It covers strings, booleans and integers, the defaults returned for missing or
 * unparsable values, and listing and deleting group subkeys. Every instance is built on the tests'
 * own key, so nothing touches a real widget's settings.
 */
using System;
using System.Linq;
using Xunit;

namespace melriza.Tests
{
    // Every widget keeps its settings through Registry; these run against a key of the tests' own.
    public class RegistryTests : IDisposable
    {
        private const string TestKey = "melriza.Tests";

        public void Dispose()
        {
            // Passing false keeps DeleteSubKeyTree from throwing when a test wrote nothing and the
            // key does not exist.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree("Software\\Norvedor\\" + TestKey, false);
        }

        [Fact]
        public void ValuesReadBackAsTheyWereWritten()
        {
            Registry registry = new Registry(TestKey, "widget");
            registry.WriteRegistry("title", "Network 1 (wired)");
            registry.WriteRegistry("showmac", true);
            registry.WriteRegistry("showstatus", false);
            registry.WriteRegistry("frequency", 300);

            // Reading through a fresh instance shows that the values were stored, not merely kept
            // by the object that wrote them.
            Registry reread = new Registry(TestKey, "widget");
            Assert.Equal("Network 1 (wired)", reread.ReadRegistryString("title", ""));
            Assert.True(reread.ReadRegistryBoolean("showmac", false));
            Assert.False(reread.ReadRegistryBoolean("showstatus", true));
            Assert.Equal(300, reread.ReadRegistryInteger("frequency", 5));
        }

        [Fact]
        public void OnlyZeroReadsFalseAndBadOrMissingTextGivesTheDefaults()
        {
            Registry registry = new Registry(TestKey, "widget");
            registry.WriteRegistry("flag", "false");
            registry.WriteRegistry("frequency", "ten");

            // The stored text "false" is expected to read as true, not false.
            Assert.True(registry.ReadRegistryBoolean("flag", false));
            Assert.False(registry.ReadRegistryBoolean("missing", false));
            // Text that is not a number gives the supplied default of 5, just as a missing value
            // does.
            Assert.Equal(5, registry.ReadRegistryInteger("frequency", 5));
            Assert.Equal(5, registry.ReadRegistryInteger("missing", 5));
            Assert.Equal("active", registry.ReadRegistryString("missing", "active"));
        }

        [Fact]
        public void GroupsAreListedUnderTheirKeyAndDeletedOneByOne()
        {
            // A Registry built on TestKey\Networks with a name writes into a group subkey of that
            // name. Registry(TestKey, "Networks").GetSubKeys then lists these groups.
            new Registry(TestKey + "\\Networks", "eth0").WriteRegistry("title", "Network 1 (wired)");
            new Registry(TestKey + "\\Networks", "wlan0").WriteRegistry("title", "Network 2 (wireless)");

            string[] subkeys = new Registry(TestKey, "Networks").GetSubKeys();
            // The list is sorted before the comparison because its order is not part of what is
            // checked.
            Assert.Equal(new[] { "eth0", "wlan0" }, subkeys.OrderBy(s => s));

            // DeleteRegistry removes only this one group, and its sibling wlan0 remains.
            new Registry(TestKey + "\\Networks", "eth0").DeleteRegistry();
            Assert.Equal(new[] { "wlan0" }, new Registry(TestKey, "Networks").GetSubKeys());
        }
    }
}
