/*
 * Declares a converter from an object to bytes, the reverse signature of YHW.
 */
namespace A { 
	public delegate byte[] PHW(object value);
}
