/*
 * Declares a callback that receives one NHW data value and returns nothing.
 */
namespace A { 
	public delegate void MIO(NHW dataValue);
}
