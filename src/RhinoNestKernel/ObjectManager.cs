/*
 * Keeps nesting objects in a dictionary keyed by integer ids issued from a running counter, and
 * links Rhino document object Guids to those ids. Add and AddRange issue ids. The Guid map lets
 * GetRhinoObjectIds and GetRhinoObjects find the Rhino geometry behind an id, and GetRhinoObjects
 * caches what it finds. RemoveAt clears an object from the dictionary, the Guid map and the cache
 * together. The GetCommon methods reduce a selection to one shared value for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RhinoNestKernel.Kernel;
using Rhino.DocObjects;
using Rhino;
using RhinoNestKernel.Kernel.Items;
using RhinoNestKernel.Nesting;

namespace RhinoNestKernel
{
    public class ObjectManager
    {
        /// <summary>
        /// Keyed by each object's Id, which is also the index that RemoveAt and the GetCommon
        /// methods expect.
        /// </summary>
        public Dictionary<int, RhinoNestObject> Objects;
        /// <summary>
        /// Maps a Rhino object Guid to the id of the nesting object it belongs to, so several Guids
        /// can point at one id.
        /// </summary>
        public Dictionary<Guid, int> GuidInternalRootIdMap;
        /// <summary>
        /// Lazily built cache of live Rhino objects per id; an entry is filled once and only
        /// dropped when that object is removed.
        /// </summary>
        private Dictionary<int, List<RhinoObject>> rootObjectMap;
        /// <summary>
        /// Only ever raised: Add pre-increments it and UpdateUsedIds refuses a lower value, so
        /// issued ids start at 1 and never repeat.
        /// </summary>
        private int lastUsedId;
        public int GetLastUsedId
        {
            get { return lastUsedId; }
        }
        public ObjectManager()
        {
            Objects = new Dictionary<int, RhinoNestObject>();
            lastUsedId = 0;
            GuidInternalRootIdMap = new Dictionary<Guid, int>();
        }

        /// <summary>
        /// This should be the method for adding objects
        /// </summary>
        /// <param name="objectToNest"></param>
        /// <returns></returns>
       
        public int Add(RhinoNestObject objectToNest)
        {
            // Pre-increment means a fresh manager hands out 1, then 2, and so on.
            objectToNest.Id = ++lastUsedId;
            Objects.Add(objectToNest.Id, objectToNest);
            return objectToNest.Id;
        }
        /// <summary>
        /// Internal use only. Used to load files
        /// </summary>
        public int Add(RhinoNestObject objectToNest, List<Guid> ids)
        {
            objectToNest.Id = ++lastUsedId;
            Objects.Add(objectToNest.Id, objectToNest);
            // A Guid already in the map makes Dictionary.Add throw ArgumentException partway
            // through the list.
            ids.ForEach(i => GuidInternalRootIdMap.Add(i, objectToNest.Id));
            return objectToNest.Id;
        }

        /// <summary>
        /// Use only for state change
        /// </summary>
        /// <param name="objectsToNest"></param>
        public void AddRange(List<RhinoNestObject> objectsToNest)
        {
            foreach (RhinoNestObject o in objectsToNest)
            {
                // The same instances are renumbered in list order, so callers holding these
                // objects see their Id change.
                o.Id = ++lastUsedId;
                Objects.Add(o.Id, o);
            }
        }

        public void ApplyIds()
        {
            foreach(KeyValuePair<int,RhinoNestObject> v in Objects)
            {
                // Copies the dictionary id into the parameters and resets RemainingCopies to the
                // full Copies count, so it must run after ids are final.
                v.Value.Parameters.Id = v.Value.Id;
                v.Value.Parameters.RemainingCopies = v.Value.Parameters.Copies;
            }
        }

        /// <summary>
        /// Returns common copy for group selection. Returns -1 for empty selection or no common value
        /// </summary>
        /// <returns></returns>
        public int GetCommonCopies(List<int> selectedIndexs)
        {
            // -1 doubles as the "empty or mixed" answer.
            int commonCopyValue = -1;
            if (Objects == null || Objects.Count == 0 || selectedIndexs == null || selectedIndexs.Count == 0)
            {
                return commonCopyValue;
            }
            else
            {
                // Selection entries are dictionary keys; an entry not in Objects makes the indexer
                // throw KeyNotFoundException.
                commonCopyValue = Objects[selectedIndexs[0]].Parameters.Copies;
                if (selectedIndexs.Count == 1)
                {
                    return commonCopyValue;
                }
                // Example: ids [3,7] with Copies 2 and 2 returns 2; Copies 2 and 4 returns -1 at
                // the second entry.
                for (int i = 1; i < selectedIndexs.Count; i++)
                {
                    if (Objects[selectedIndexs[i]].Parameters.Copies != commonCopyValue)
                    {
                        return -1;
                    }
                }
            }
            return commonCopyValue;
        }
        /// <summary>
        /// Returns common criterion for group selection. Returns ObjectCriterion.Unset for empty selection or no common value
        /// </summary>
        /// <returns></returns>
        public ObjectCriterion GetCommonCriterion(List<int> selectedIndexs)
        {
            ObjectCriterion commonCriterion = ObjectCriterion.Unset;
            if (Objects == null || Objects.Count == 0 || selectedIndexs == null || selectedIndexs.Count == 0)
            {
                return commonCriterion;
            }
            else
            {
                // Same first-value-then-compare scheme as GetCommonCopies, with Unset as the mixed
                // result.
                commonCriterion = Objects[selectedIndexs[0]].Parameters.Criterion;
                if (selectedIndexs.Count == 1)
                {
                    return commonCriterion;
                }
                for (int i = 1; i < selectedIndexs.Count; i++)
                {
                    if (Objects[selectedIndexs[i]].Parameters.Criterion != commonCriterion)
                    {
                        return ObjectCriterion.Unset;
                    }
                }
            }
            return commonCriterion;
        }
        /// <summary>
        /// Returns common orientation for group selection. Returns ObjectOrientation.Unset for empty selection or no common value
        /// </summary>
        /// <returns></returns>
        public ObjectOrientation GetCommonOrientation(List<int> selectedIndexs)
        {
            ObjectOrientation commonOrientation = ObjectOrientation.Unset;
            if (Objects == null || Objects.Count == 0 || selectedIndexs == null || selectedIndexs.Count == 0)
            {
                return commonOrientation;
            }
            else
            {
                // Compares by enum value; any difference returns Unset at once.
                commonOrientation = Objects[selectedIndexs[0]].Parameters.Orientation;
                if (selectedIndexs.Count == 1)
                {
                    return commonOrientation;
                }
                for (int i = 1; i < selectedIndexs.Count; i++)
                {
                    if (Objects[selectedIndexs[i]].Parameters.Orientation != commonOrientation)
                    {
                        return ObjectOrientation.Unset;
                    }
                }
            }
            return commonOrientation;
        }
        /// <summary>
        /// Returns common priority for group selection. Returns -1 for empty selection or no common value
        /// </summary>
        /// <returns></returns>
        public int GetCommonPriorities(List<int> selectedIndexs)
        {
            int commonPriorityValue = -1;
            if (Objects == null || Objects.Count == 0 || selectedIndexs == null || selectedIndexs.Count == 0)
            {
                return commonPriorityValue;
            }
            else
            { 
                // Same scheme again; -1 means empty or mixed priorities.
                commonPriorityValue = Objects[selectedIndexs[0]].Parameters.Priority;
                if (selectedIndexs.Count == 1)
                {
                    return commonPriorityValue;
                }
                for (int i = 1; i < selectedIndexs.Count; i++)
                {
                    if (Objects[selectedIndexs[i]].Parameters.Priority != commonPriorityValue)
                    {
                        return -1;
                    }
                }
            }
            return commonPriorityValue;
        }

        public List<Guid> GetRhinoObjectIds(RhinoNestObject obj)
        {
            // Linear scan of the whole Guid map, so cost grows with the number of mapped Guids.
            return GuidInternalRootIdMap.Where(e => e.Value == obj.Id).Select(e => e.Key).ToList();
        }

        public List<Guid> GetRhinoObjectIds(Int32 objID)
        {
            return GuidInternalRootIdMap.Where(e => e.Value == objID).Select(e => e.Key).ToList();
        }
        
        /// <summary>
        /// Result for an id is computed once and then reused, so Rhino objects added or deleted
        /// later are not reflected until the entry is removed.
        /// </summary>
        public List<RhinoObject> GetRhinoObjects(RhinoNestObject obj)
        {
            if(rootObjectMap == null)
            {
                rootObjectMap = new Dictionary<int, List<RhinoObject>>();
            }
            if (!rootObjectMap.ContainsKey(obj.Id))
            {
                // A HashSet turns each membership test during the document walk into a
                // constant-time check.
                HashSet<Guid> IdsToAdd = new HashSet<Guid>(GetRhinoObjectIds(obj));
                // Walks every object in the active Rhino document and keeps those whose Guid is
                // mapped to this id.
                var rhObjectEnumerator = RhinoDoc.ActiveDoc.Objects.GetEnumerator();
                List<RhinoObject> objs = new List<RhinoObject>();
                while (rhObjectEnumerator.MoveNext())
                {
                    if (IdsToAdd.Contains(rhObjectEnumerator.Current.Id))
                    {
                        // Deleted objects can still be enumerated, so they are skipped here.
                        if (!rhObjectEnumerator.Current.IsDeleted)
                        {
                            objs.Add(rhObjectEnumerator.Current);
                        }
                    }
                }
                rootObjectMap.Add(obj.Id, objs);
            }
            return rootObjectMap[obj.Id];
        }
        public void RemoveAt(int index)
        {
            // The argument is an id key, not a list position; negative or unknown ids throw
            // ArgumentOutOfRangeException.
            if (index < 0 || !Objects.ContainsKey(index))
            {
                throw new ArgumentOutOfRangeException();
            }
            else
            {
                RhinoNestObject rno = Objects[index];
                Objects.Remove(index);
                // Drops the object's Guid map entries and cached Rhino objects after it leaves the
                // dictionary.
                RemoveRhinoObjectGuidsFromMaps(rno);
            }
        }

        public int TotalCopies()
        {
            // Sums Copies over every stored object; an empty manager gives 0.
            return Objects.Values.Sum(o => o.Parameters.Copies);
        }
        public int TotalRemainingCopies()
        {
            return Objects.Values.Sum(o => o.Parameters.RemainingCopies);
        }
        /// <summary>
        /// Moves the counter up to newId so the next Add issues newId + 1; a lower value throws
        /// InvalidOperationException.
        /// </summary>
        public void UpdateUsedIds(int newId)
        {
            if (lastUsedId > newId)
            {
                throw new InvalidOperationException();
            }
            lastUsedId = newId;
        }
        /// <summary>
        /// With completedOnly true, only objects whose RemainingCopies is exactly 0 contribute
        /// their Guids; with false, every object does.
        /// </summary>
        internal List<Guid> GetAllRhinoObjectIds(bool completedOnly = true)
        {
            List<Guid> remainingOIDs = new List<Guid>();
            foreach(KeyValuePair<int,RhinoNestObject> kv in Objects)
            {
                if ((completedOnly && kv.Value.Parameters.RemainingCopies != 0))
                {
                    continue;
                }
                remainingOIDs.AddRange(GetRhinoObjectIds(kv.Value));
            }
            return remainingOIDs;
        }
        internal void MergeFrom(ObjectManager objMan)
        {
            // Counter value before the merge, used as the shift for the incoming Guid map entries.
            int idOffset = lastUsedId;
            // The incoming objects are renumbered from lastUsedId + 1 on, in the source
            // dictionary's enumeration order.
            AddRange(objMan.Objects.Values.ToList());
            foreach (KeyValuePair<Guid, int> kv in objMan.GuidInternalRootIdMap)
            {
                // Each incoming Guid's id is shifted by the old counter, e.g. counter 5 and source
                // id 2 gives 7.
                GuidInternalRootIdMap.Add(kv.Key, kv.Value + idOffset);
            }
        }
        /// <summary>
        /// Every Guid currently mapped to newRootId is pointed at prevRootId instead, e.g. Guids
        /// under 9 move to 4; nothing happens when the map is null or empty.
        /// </summary>
        internal void AssignRootId(int prevRootId, int newRootId)
        {
            
            if (GuidInternalRootIdMap != null && GuidInternalRootIdMap.Count > 0)
            {
                // GetRhinoObjectIds returns a new list, so the map can be written inside ForEach
                // without changing the collection being enumerated.
                GetRhinoObjectIds(newRootId).ForEach(r => GuidInternalRootIdMap[r] = prevRootId);
            }
        }
        void RemoveRhinoObjectGuidsFromMaps(RhinoNestObject obj)
        {
            GetRhinoObjectIds(obj).ForEach(g => GuidInternalRootIdMap.Remove(g));
            // The cache may never have been built, hence the null-conditional call.
            rootObjectMap?.Remove(obj.Id);
        }
    }
}
