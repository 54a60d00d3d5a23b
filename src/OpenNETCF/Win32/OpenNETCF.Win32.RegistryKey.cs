namespace OpenNETCF.Win32
{
	public sealed class RegistryKey
	{
		private uint m_handle;
		private string m_name;
		private bool m_isRoot;

		/// <summary>
		/// Keeps the predefined or opened handle, the path text for display and the root flag.
		/// </summary>
		internal RegistryKey(uint handle, string name, bool isRoot)
		{
			m_handle = handle;
			m_name = name;
			m_isRoot = isRoot;
		}

		public override string ToString()
		{
			return m_name;
		}
	}
}
