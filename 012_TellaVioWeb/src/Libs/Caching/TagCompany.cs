/*
 * Holds a tag ID and a company ID as one key with value equality. Equals compares both fields, and
 * GetHashCode combines the same two, so equal instances hash alike.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace TellaVio.Web.Libs.Caching;

public class TagCompany:IEquatable<TagCompany>
{
    public string TagID { get; set; }
    public long CompanyID { get; set; }


    public bool Equals(TagCompany? other)
    {
        var result = other.TagID == TagID && other.CompanyID == CompanyID;
        return result;
    }
    public override int GetHashCode()
    {
        return HashCode.Combine(TagID, CompanyID);
    }
}
