/*
 * Neighbourhood choices; Eight and EIGHT are aliases that share TwoD_8's value.
 */
namespace im3light
{
    public enum Connectivity { TwoD_4, TwoD_8, TwoD_24, Eight = TwoD_8, EIGHT = TwoD_8 };
}
