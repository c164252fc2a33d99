/// <summary>
/// Data helpers for the storage classes. KeyChainValueManager imports the name but calls no
/// member yet.
/// </summary>
public class DataUtils
{
}
