/*
 * Serialized record of age bracket, last authentication time and money spent.
 */
using System;


public class AgeAuthenticationData
{
	public int version;
	public AgeAuthenticationManager.AgeKind age;
	public DateTime authenticationDate;
	public uint usedMoney;
}
