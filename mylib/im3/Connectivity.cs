/*
 * Names three two-dimensional connectivity options, labelled 4, 8 and 24.
 */
namespace mylib.im3
{
	public enum Connectivity
	{
		TwoD_4,
		TwoD_8,
		TwoD_24
	}
}
