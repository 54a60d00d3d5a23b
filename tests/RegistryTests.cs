/*
 * Checks that each of the four predefined root keys converts to its name with a leading backslash.
 */
using OpenNETCF.Win32;
using Xunit;

namespace Pocket_SharpMT.Tests
{
    public class RegistryTests
    {
        [Fact]
        public void RootKeysShowTheirPaths()
        {
            Assert.Equal(@"\HKEY_LOCAL_MACHINE", Registry.LocalMachine.ToString());
            Assert.Equal(@"\HKEY_CURRENT_USER", Registry.CurrentUser.ToString());
            Assert.Equal(@"\HKEY_CLASSES_ROOT", Registry.ClassesRoot.ToString());
            Assert.Equal(@"\HKEY_USERS", Registry.Users.ToString());
        }
    }
}
