using System;

namespace Ralmetra.Core.Epub.Reader.Container
{
	/// <summary>
	/// Kinds of configuration changes, combinable as flags.
	/// </summary>
	[Flags]
	public enum ConfigChageType
	{
		/// <summary>
		/// Values are distinct powers of two, so several changes can be combined in one value; new
		/// members must keep to unused bits.
		/// </summary>
		None = 0,
		ScreenSize = 1,
		TopBottomMargins = 2,
		SideMargins = 4,
		NightMode = 8,
		Font = 16,
		Align = 32,
		LineSpacing = 64,
		Colors = 128
	}
}
