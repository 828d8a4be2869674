/*
 * An extension method that overwrites every element of an array with one value.
 */
namespace CyviLin.Util
{
    public static class ArrayUtil
	{
		public static void Populate<T>(this T[] arr, T value ) 
		{
		    for (int i = 0; i < arr.Length; i++)
		    {
		        arr[i] = value;
		    }
		}
	}
}
