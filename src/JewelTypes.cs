namespace Jewels
{
	//The seven jewel types, in the order of the 128-pixel cells of the jewel sheets;
	//MAX is no jewel at all
	public enum JewelTypes
	{
		YELLOW,
		BLUE,
		CYAN,
		GREEN,
		PURPLE,
		RED,
		WHITE,
		MAX
	}

	//Which way a jewel moves
	public enum Direction
	{
		NONE,
		UP,
		DOWN,
		LEFT,
		RIGHT
	}
}
