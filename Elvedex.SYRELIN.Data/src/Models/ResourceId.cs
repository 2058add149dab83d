/*
 * Identifies a resource by an integer paired with a ResourceRole, and equality and hashing use
 * both parts. The same number under different roles is therefore a different id. The text form is
 * the role's serialized value, then "#", then the number, and Deserialize splits on "#" to rebuild
 * it.
 */
using System;
using System.Collections.Generic;

namespace Elvedex.SYRELIN.Data.Models
{
  /// <summary>
  /// Структура для идентификации ресурса
  /// </summary>
  public struct ResourceId : IEquatable<ResourceId>
  {
    private int _value;
    private ResourceRole _role;

    public static ResourceId Empty = new ResourceId();
    /// <summary>
    /// Unlike Empty, which keeps the default role, this is value 0 with role Resource, so the two
    /// are not equal.
    /// </summary>
    public static ResourceId EmptyResource = new ResourceId() { _role = ResourceRole.Resource };

    public int Value { get { return _value; } }
    public ResourceRole Role { get { return _role; } }

    /// <summary>
    /// Compares exactly as Equals does, for collections that take an explicit comparer.
    /// </summary>
    private static readonly IEqualityComparer<ResourceId> ValueRoleComparerInstance = new ValueRoleEqualityComparer();

    public static IEqualityComparer<ResourceId> ValueRoleComparer
    {
      get { return ValueRoleComparerInstance; }
    }

    public ResourceId(int value, ResourceRole role)
    {
      _value = value;
      _role = role;
    }

    public bool Equals(ResourceId other)
    {
      return _value == other._value && _role == other._role;
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
        return false;
      return obj is ResourceId && Equals((ResourceId)obj);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // The value is multiplied by 397 before the XOR with the role, and overflow wraps
        // silently, so value 1 with role 0 hashes to 397.
        return (_value * 397) ^ (int)_role;
      }
    }

    public static bool operator ==(ResourceId left, ResourceId right)
    {
      return left.Equals(right);
    }

    public static bool operator !=(ResourceId left, ResourceId right)
    {
      return !left.Equals(right);
    }

    private sealed class ValueRoleEqualityComparer : IEqualityComparer<ResourceId>
    {
      public bool Equals(ResourceId x, ResourceId y)
      {
        return x._value == y._value && x._role == y._role;
      }

      public int GetHashCode(ResourceId obj)
      {
        unchecked
        {
          return (obj._value * 397) ^ (int)obj._role;
        }
      }
    }

    public override string ToString()
    {
      return Serialize();
    }

    public string Serialize()
    {
      return this._role.GetSerializedValue() + "#" + _value;
    }

    public static ResourceId Deserialize(string serialized)
    {
      // Any exception is caught and the default is returned, which equals Empty, for example on
      // null input, text without "#" or a non-numeric number part. Parts after a second "#" are
      // ignored.
      try
      {
        var sublist = serialized.Split('#');
        var role = sublist[0].GetDeserializedValue();
        int id = Int32.Parse(sublist[1]);
        return new ResourceId(id, role);
      }
      catch (Exception)
      {
        return default(ResourceId);
      }
    }
  }
}
