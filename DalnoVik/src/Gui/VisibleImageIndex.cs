namespace DalnoVik.Gui
{
	/// <summary>
	/// Which of ImageLink's two pictures is shown. The halo triangle names are the same
	/// pictures: pointing right (collapsed) is Image1, pointing down (expanded) is Image2.
	/// </summary>
	public enum VisibleImageIndex
	{
		Image1 = 0,
		Image2 = 1,
		HaloTriangleRight = Image1,
		HaloTriangleDown = Image2
	}
}
