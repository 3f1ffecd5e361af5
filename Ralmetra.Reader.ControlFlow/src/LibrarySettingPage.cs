/*
 * Names the pages within the library settings: view, memory and wall.
 */
namespace Ralmetra.Reader.ControlFlow {
	public enum LibrarySettingPage {
		VIEW,
		MEMORY,
		WALL
	}
}
