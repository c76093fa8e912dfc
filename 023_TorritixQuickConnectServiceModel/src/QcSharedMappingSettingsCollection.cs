/*
 * Presents a mapping pair's internal shared mapping settings as an editable collection of public
 * wrappers. Reads convert each internal item through the pair's SharedMappingSettingsHolder;
 * writes pass the wrapper's Settings object into the internal list. Add checks that the item
 * belongs to the same pair and has both associated connections set. It then skips the item without
 * notice when an entry with the same four shared ids already exists. Contains and Remove compare
 * internal Settings objects, so matching relies on the internal collection's comparison rather
 * than on the wrappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InternalMapping = Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    public class QcSharedMappingSettingsCollection : ICollection<QcSharedMappingSettings>
    {
        private QcMappingPair qcMappingPair;        
        /// <summary>
        /// This is the pair's own collection, captured at construction, so every change here also
        /// changes the pair.
        /// </summary>
        private InternalMapping.SharedMappingSettingsCollection settings;

        internal QcSharedMappingSettingsCollection(QcMappingPair qcMappingPair)
        {
            this.qcMappingPair = qcMappingPair;
            this.settings = qcMappingPair.LinkedObjectTypesPair.SharedMappingSettingsCollection;
        }

        /// <summary>
        /// The getter returns null for a null internal slot instead of converting it.
        /// </summary>
        public QcSharedMappingSettings this[int index]
        {
            get
            {
                return ExecuteOrNull(() => settings[index],
                                     o => ToQcSharedMappingSettings(o));
            }
            // The setter writes directly and skips Add's ownership, connection and duplicate
            // checks.
            set
            {
                settings[index] = value.Settings;
            }
        }

        /// <summary>
        /// A duplicate is dropped silently, so Count stays the same and the caller gets no signal.
        /// </summary>
        public void Add(QcSharedMappingSettings item)
        {
            CheckSharedMappingSettings(item);
            if (!DuplicateCheck(item))
            {
                this.settings.Add(item.Settings);
            }
        }

        public void Clear()
        {
            settings.Clear();
        }

        public bool Contains(QcSharedMappingSettings item)
        {
            return settings.Contains(item.Settings);
        }

        /// <summary>
        /// The whole converted sequence is materialised first. Array.CopyTo then throws if the
        /// target is too small from arrayIndex onward.
        /// </summary>
        public void CopyTo(QcSharedMappingSettings[] array, int arrayIndex)
        {
            ToQcSharedMappingSettings(settings).ToArray().CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return settings.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(QcSharedMappingSettings item)
        {
            return settings.Remove(item.Settings);
        }

        /// <summary>
        /// Select is lazy, so each item is converted through the holder as enumeration reaches it.
        /// </summary>
        public IEnumerator<QcSharedMappingSettings> GetEnumerator()
        {
            return ToQcSharedMappingSettings(settings).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ToQcSharedMappingSettings(settings).GetEnumerator(); 
        }
        
        /// <summary>
        /// Runs f1 and passes its result to f2 only when it is non-null. For example, a null slot
        /// gives null without calling f2, while a non-null slot gives f2's conversion.
        /// </summary>
        private static T2 ExecuteOrNull<T1, T2>(Func<T1> f1, Func<T1, T2> f2) where T1 : class where T2 : class
        {
            T1 result1 = f1.Invoke();
            if (result1 == null)
            {
                return null;
            }

            T2 result2 = f2.Invoke(result1);
            return result2;
        }
        
        /// <summary>
        /// The holder maps internal settings to their public wrapper, so the same internal object
        /// is looked up rather than wrapped anew.
        /// </summary>
        private QcSharedMappingSettings ToQcSharedMappingSettings(SharedMappingSettings settings)
        {
            var sharedMappingSettings = qcMappingPair.SharedMappingSettingsHolder.GetSharedMappingSettingsForInternalSettings(settings);
            return sharedMappingSettings;
        }

        private IEnumerable<QcSharedMappingSettings> ToQcSharedMappingSettings(InternalMapping.SharedMappingSettingsCollection settings)
        {
            var convertedSettings = settings.Select(o => ToQcSharedMappingSettings(o));
            return convertedSettings;
        }

        private void CheckSharedMappingSettings(QcSharedMappingSettings settings)
        {
            // Reference equality is required, so settings created for another pair are rejected
            // even if that pair holds equal values.
            if(!object.ReferenceEquals(qcMappingPair, settings.MappingPair))
            {
                throw new InvalidOperationException("Invalid value specified in the Item parameter of the Add method.");
            }

            // Guid.Empty marks an associated connection that was never set; the message names the
            // connection left without one.
            if(settings.Settings.SharedConnection1Id == Guid.Empty)
            {
                throw new InvalidOperationException(String.Format("No associated connections specified for connection with ID {0}. To specify an associated connection, use the SetAssociatedConnection method.", settings.Settings.Connection1Id));
            }

            if(settings.Settings.SharedConnection2Id == Guid.Empty)
            {
                throw new InvalidOperationException(String.Format("No associated connections specified for connection with ID {0}. To specify an associated connection, use the SetAssociatedConnection method.", settings.Settings.Connection2Id));
            }
        }

        private bool DuplicateCheck(QcSharedMappingSettings settings)
        {
            // Only the four shared ids are compared. Two settings that match on all four count as
            // duplicates even when their other fields differ.
            return this.settings.Any(o => o.SharedLinkedConnectionsPairId == settings.Settings.SharedLinkedConnectionsPairId &&
                                          o.SharedLinkedObjectTypesPairId == settings.Settings.SharedLinkedObjectTypesPairId && 
                                          o.SharedConnection1Id == settings.Settings.SharedConnection1Id &&
                                          o.SharedConnection2Id == settings.Settings.SharedConnection2Id);
        }
    }
}
