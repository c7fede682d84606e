/*
 * Marker attribute with no members, for properties and fields only.
 */
using System;

namespace LansaVo
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class JsonRequestIgnoreAttribute : Attribute
	{
	}
}
