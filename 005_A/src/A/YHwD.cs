/*
 * Declares a converter that builds an object from a byte buffer.
 */
namespace A { 
	public delegate object YHW(byte[] buffer);
}
