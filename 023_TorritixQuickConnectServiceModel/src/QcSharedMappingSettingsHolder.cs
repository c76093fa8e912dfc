/*
 * Keeps one QcSharedMappingSettings per shared settings Id for a single mapping pair. Lookups go
 * through the dictionary first and read the shared pair from the service only on a miss. Newly
 * created settings are added to the dictionary at once, so later lookups by the same Id return
 * that instance.
 */
using System;
using System.Collections.Generic;

using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Main purpose of this class is to incapsulate operations related to reading/creation of shared mapping pairs and settings
    /// </summary>
    internal class QcSharedMappingSettingsHolder
    {
        private QcMappingPair mappingPair;
        private QcService qcService;

        // We need to keep this dictionary because QcMappingPair.SharedMappingSettings property may be called many times
        private Dictionary<Guid, QcSharedMappingSettings> sharedMappingSettings =
            new Dictionary<Guid, QcSharedMappingSettings>();

        internal QcSharedMappingSettingsHolder(QcService qcService, QcMappingPair mappingPair)
        {
            this.qcService = qcService;
            this.mappingPair = mappingPair;
        }

        /// <summary>
        /// Returns null for null input. A cache hit returns the stored instance. On a miss the
        /// shared pair is read from the service.
        /// </summary>
        public QcSharedMappingSettings GetSharedMappingSettingsForInternalSettings(SharedMappingSettings settings)
        {
            if (settings == null)
            {
                return null;
            }

            QcSharedMappingSettings existingSharedMappingSettings;

            if (sharedMappingSettings.TryGetValue(settings.Id, out existingSharedMappingSettings) == false)
            {
                existingSharedMappingSettings = ReadSharedMappingPairForSettings(settings);
                // Only successful reads are cached, so a missing pair is looked up again on the
                // next call.
                if (existingSharedMappingSettings != null)
                {
                    sharedMappingSettings[settings.Id] = existingSharedMappingSettings;
                }
            }

            return existingSharedMappingSettings;
        }

        /// <summary>
        /// A null pair gives null. Otherwise the new settings are stored under their own
        /// Settings.Id, replacing any entry with that Id.
        /// </summary>
        public QcSharedMappingSettings CreateNewSharedMappingSettings(QcMappingPair sharedMappingPair)
        {
            if (sharedMappingPair == null)
            {
                return null;
            }

            var newSharedMappingSettings = new QcSharedMappingSettings(mappingPair, sharedMappingPair);
            sharedMappingSettings[newSharedMappingSettings.Settings.Id] = newSharedMappingSettings;

            return newSharedMappingSettings;
        }

        /// <summary>
        /// Resolves the shared connections pair by its id, then the types pair inside it by the
        /// types pair id. Returns null if either is missing.
        /// </summary>
        private QcSharedMappingSettings ReadSharedMappingPairForSettings(SharedMappingSettings settings)
        {
            QcSharedMappingSettings result = null;

            var linkedConnectionsPair = qcService.QcServiceClient
                                                 .GetLinkedConnectionsPairById(settings.SharedLinkedConnectionsPairId);

            if (linkedConnectionsPair != null)
            {
                LinkedObjectTypesPair linkedObjectTypesPair = null;

                if (linkedConnectionsPair.LinkedObjectTypePairs.TryGetValue(
                    settings.SharedLinkedObjectTypesPairId,
                    out linkedObjectTypesPair
                ))
                {
                    // The shared side becomes a fresh QcMappingPair. The holder's own mappingPair
                    // goes first, with the loaded settings kept as given.
                    result = new QcSharedMappingSettings(
                        mappingPair,
                        new QcMappingPair(qcService, linkedConnectionsPair, linkedObjectTypesPair),
                        settings
                    );
                }
            }

            return result;
        }
    }
}
