/*
 * Exposes four shared root registry keys as static fields. Each is built once, on first use of the
 * class, from a RootKeys handle value and its hive path.
 */
namespace OpenNETCF.Win32
{
	public sealed class Registry
	{
		static public readonly RegistryKey LocalMachine		= new RegistryKey( (uint)RootKeys.LocalMachine,		@"\HKEY_LOCAL_MACHINE",			true);
		static public readonly RegistryKey CurrentUser		= new RegistryKey( (uint)RootKeys.CurrentUser,		@"\HKEY_CURRENT_USER",				true);
		static public readonly RegistryKey ClassesRoot		= new RegistryKey( (uint)RootKeys.ClassesRoot,		@"\HKEY_CLASSES_ROOT",				true);
		static public readonly RegistryKey Users			= new RegistryKey( (uint)RootKeys.Users,			@"\HKEY_USERS",					true);
	}
}
