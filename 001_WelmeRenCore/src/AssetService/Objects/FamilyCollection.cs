using System;
using System.Collections;
using System.Collections.Generic;

namespace WelmeRen.Core.AssetService.Objects
{
  /// <summary>
  /// Generic class that encapsulates operations for Family objects.
  /// </summary>
  /// <remarks>
  /// Prefer this to a collection of family objects because it minimizes
  /// duplicate family instances when performing operations like merging.
  /// </remarks>
  public class FamilyCollection : IEnumerable<Family>
  {
    /// <summary>
    /// Keyed by family Id, so one Id maps to exactly one instance. The first instance added wins.
    /// </summary>
    readonly Dictionary<Guid, Family> m_familyDictionary = new Dictionary<Guid, Family>();

    public FamilyCollection()
    { }

    public FamilyCollection(IEnumerable<Family> collection)
    {
      AddRange(collection);
    }

    public void Add(Family familyToAdd)
    {
      // A family whose Id is already present is ignored, even if it is a different object with
      // different data.
      if (!Contains(familyToAdd))
      {
        m_familyDictionary.Add(familyToAdd.Id, familyToAdd);
      }
    }

    public void AddRange(IEnumerable<Family> list)
    {
      foreach (Family family in list)
      {
        Add(family);
      }
    }

    public int Count
    {
      get { return m_familyDictionary.Count; }
    }

    public Family GetFamily(Guid familyId)
    {
      // Throws KeyNotFoundException for an unknown Id. Use TryGetFamily when absence is expected.
      return m_familyDictionary[familyId];
    }

    /// <summary>
    /// Determines whether this collection contains the same family as specified.
    /// </summary>
    public bool Contains(Family family)
    {
      return m_familyDictionary.ContainsKey(family.Id);
    }

    /// <summary>
    /// Determines whether this collection contains a family with the same id as specified.
    /// </summary>
    public bool Contains(Guid familyId)
    {
      return m_familyDictionary.ContainsKey(familyId);
    }

    public bool TryGetFamily(Guid familyId, out Family family)
    {
      return m_familyDictionary.TryGetValue(familyId, out family);
    }

    /// <summary>
    /// Unknown Ids are skipped. Results follow the order of the given Ids, and an Id passed twice
    /// is yielded twice.
    /// </summary>
    public IEnumerable<Family> GetFamilies(params Guid[] familyIds)
    {
      foreach (var familyId in familyIds)
      {
        Family family;
        if (TryGetFamily(familyId, out family))
        {
          yield return family;
        }
      }
    }

    public void Clear()
    {
      m_familyDictionary.Clear();
    }

    public IEnumerator<Family> GetEnumerator()
    {
      // Order is the dictionary's enumeration order, which callers should not treat as sorted.
      return ((IEnumerable<Family>) m_familyDictionary.Values).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return ((IEnumerable) m_familyDictionary.Values).GetEnumerator();
    }
  }
}
