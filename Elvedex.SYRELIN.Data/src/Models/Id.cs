/*
 * Wraps a Guid as an identifier that compares by value and writes itself as 32 hex digits without
 * hyphens (format "N"). Deserialize rebuilds it from a Guid string or from an integer. An integer
 * is looked up in IdMapper.NetworkToPilotIds and given a new random Guid on its first use. Input
 * that is neither gives Empty.
 */
using System;

namespace Elvedex.SYRELIN.Data.Models
{
  [Serializable]
  public struct Id : IEquatable<Id>
  {
    public Guid _value;
    public static Id Empty;
    public Id(Guid value)
    {
      _value = value;
    }

    public Guid Value { get { return _value; } }

    public override int GetHashCode()
    {
      return _value.GetHashCode();
    }

    public bool Equals(Id other)
    {
      return _value.Equals(other._value);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
      {
        return false;
      }
      return obj is Id && Equals((Id)obj);
    }

    public static bool operator ==(Id left, Id right)
    {
      return left.Equals(right);
    }

    public static bool operator !=(Id left, Id right)
    {
      return !left.Equals(right);
    }

    public string Serialize()
    {
      return _value.ToString("N");
    }

    public static Id Deserialize(string serialized)
    {
      int networkId;
      Guid id;
      // Guid.TryParse accepts the "N" form that Serialize writes as well as the hyphenated forms,
      // so ToString output parses back to an equal Id.
      if (Guid.TryParse(serialized, out id))
      {
        return new Id(id);
      }
      else if (Int32.TryParse(serialized, out networkId))
      {
        // A new integer gets its Guid once and later calls read the stored one, so "42" parsed
        // twice yields equal Ids.
        if (!IdMapper.NetworkToPilotIds.ContainsKey(networkId))
        {
          IdMapper.NetworkToPilotIds.Add(networkId, Guid.NewGuid());
        }
        var newId = IdMapper.NetworkToPilotIds[networkId];
        return new Id(newId);
      }
      else
      {
        return Empty;
      }
    }

    public override string ToString()
    {
      return Serialize();
    }
  }
}
