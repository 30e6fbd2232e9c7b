/*
 * Keeps reusable instances of one MonoBehaviour prefab. An instance counts as free when its
 * GameObject is inactive in the hierarchy and it is not locked, so callers hand objects back by
 * deactivating them. GetFirstAvailable reuses the first free instance or creates one, optionally
 * locking it so it stays out of reuse until UnlockObject. PopulatePool pre-creates inactive
 * instances, and ReleasePool destroys all of them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.DBIX
{
  public class ObjectPool<T> where T : MonoBehaviour
  {
    private T _prefab;

    private List<T> _objectPoolList;
    
    /// <summary>
    /// _lockedObjectsList is needed as pool reset in StepPanelUI.foreach (NextMultiChronologicalInstructionStepHelpers.foreach (BiProgressTracker.cs.progressedSteps))
    /// would ultimately result in the highlighter animations missing
    /// </summary>
    private List<T> _lockedObjectsList;

    /// <summary>
    /// Optional parent for every instance; when null, instances stay at the scene root.
    /// </summary>
    private Transform _root;

    public ObjectPool(T prefab, Transform root = null)
    {
      _prefab = prefab;
      _objectPoolList = new List<T>();
      _lockedObjectsList = new List<T>();
      _root = root;
    }

    public ObjectPool(T prefab, int initialSize, Transform root = null)
    {
      _prefab = prefab;
      _objectPoolList = new List<T>();
      _lockedObjectsList = new List<T>();
      _root = root;
      PopulatePool(initialSize);
    }

    public T GetFirstAvailable(bool locked = false)
    {
      for (int i = 0; i < _objectPoolList.Count; ++i)
      {
        // Because the test uses activeInHierarchy, an active object under an inactive root also
        // counts as free.
        if (!_objectPoolList[i].gameObject.activeInHierarchy && !IsObjectLocked(_objectPoolList[i]))
        {
          _objectPoolList[i].gameObject.SetActive(true);
          if (locked)
          {
            SetObjectLocked(_objectPoolList[i]);
          }
          return _objectPoolList[i];
        }
      }

      // With no free object a new instance is created and kept, so the pool grows on demand with
      // no upper bound.
      var t = Object.Instantiate(_prefab).GetComponent<T>();
      _objectPoolList.Add(t);

      if (_root)
      { t.transform.SetParent(_root); }

      if(locked)
      {
        SetObjectLocked(t);
      }

      t.gameObject.SetActive(true);
      return t;
    }

    private bool IsObjectLocked(T lockedObject)
    {
      return _lockedObjectsList.Contains(lockedObject);
    }

    private void SetObjectLocked(T lockedObject)
    {
      if(!_lockedObjectsList.Contains(lockedObject))
      {
        _lockedObjectsList.Add(lockedObject);
      }
    }

    public void UnlockObject(T lockedObject)
    {
      if(_lockedObjectsList.Contains(lockedObject))
      {
        _lockedObjectsList.Remove(lockedObject);
      }
    }

    /// <summary>
    /// Gets the current size of the pool
    /// </summary>
    public int GetPoolSize()
    {
      return _objectPoolList.Count;
    }


    public void PopulatePool(int nrOfObjects)
    {
      for (int i = 0; i < nrOfObjects; ++i)
      {
        var t = Object.Instantiate(_prefab).GetComponent<T>();
        _objectPoolList.Add(t);
        // Instantiate keeps the prefab's active state, so an active prefab's Awake and OnEnable
        // run before the instance is switched off.
        t.gameObject.SetActive(false);

        if (_root)
        { t.transform.SetParent(_root); }


      }
    }

    public void ReleasePool()
    {
      foreach (var obj in _objectPoolList)
      {
        // Destroy takes effect at the end of the frame, while the list is cleared at once.
        Object.Destroy(obj.gameObject);
      }
      _objectPoolList.Clear();
    }

  }

}
