/// <summary>
/// Unpacks a uint into 32 bools, lowest bit first at index 0.
/// </summary>
static class Helpers 
{
    public static bool[] DeserializeUint (uint value)
    {
	bool[] boolArray = new bool[32];

	for (int i=0 ; i<32 ; i++)
	{
		boolArray[i] = ((value & 1) == 1);
		value >>= 1;
	}
	return boolArray;
    }

}
