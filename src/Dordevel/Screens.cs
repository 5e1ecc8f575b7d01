/*
 * The two screens SceneController.ShowScreen switches between: menu and game.
 */
namespace Dordevel
{
	public enum Screens
	{
		menu,
		game
	}
}
