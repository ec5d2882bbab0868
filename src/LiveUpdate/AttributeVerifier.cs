/*
 * Checks a model's outgoing attributes against each other and against a live modeller database
 * before they are sent. The constructor sorts the model's attributes into buckets keyed by
 * category string. getEmptyAttributeNames and getConflictingOutgoingAttributeNames look through
 * those buckets for blank and repeated names. findConflictingAttributesWithLiveModel refuses to
 * run while repeated names exist; it reads supports, loads and sections from the modeller once,
 * caches them, pairs them with outgoing attributes by name and reports pairs whose kinds disagree.
 * getReferredAttributesNotInLiveModel separately asks the modeller whether each attribute referred
 * to by a member exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BIMExport.LPIModelObjects;

namespace pelrora.LiveUpdate
{
    /// <summary>
    /// Holds two pieces of state: a snapshot of the outgoing attributes taken at construction, and
    /// a cache of live attributes filled on first use. Neither is rebuilt afterwards.
    /// </summary>
    internal class AttributeVerifier
    {
        #region Constants

        /// <summary>
        /// These strings key both bucket dictionaries and are also passed to db.getAttributes, so a
        /// live bucket and an outgoing bucket pair up only because they share the same constant.
        /// </summary>
        private const string ISOTROPIC_MATERIAL = "ISOTROPIC MATERIAL";

        private const string ACTIVATE = "ACTIVATE";

        private const string DEACTIVATE = "DEACTIVATE";

        private const string SECTION = "SECTION";

        private const string SURFACE_GEOMETRIC = "SURFACE GEOMETRIC";

        private const string LINE_GEOMETRIC = "LINE GEOMETRIC";

        private const string LINE_MESH = "LINE MESH";

        private const string SURFACE_MESH = "SURFACE MESH";

        private const string VOLUME_MESH = "VOLUME MESH";

        private const string LOADING = "LOADING";

        private const string STRUCTURAL_SUPPORT = "STRUCTURAL SUPPORT";

        #endregion

        LPIModelData m_modelData;

        /// <summary>
        /// Maps category key to entries of (mapped type, name, attribute). The stored type is the
        /// keyByType key that matched, which is not always the attribute's runtime type.
        /// </summary>
        Dictionary<string, List<Tuple<Type, string, LPIAttribute>>> m_outgoingAttributesByLorvilorType;

        /// <summary>
        /// Stays null until the first call to findConflictingAttributesWithLiveModel. After that,
        /// later calls reuse it and do not read their own modeller argument.
        /// </summary>
        Dictionary<string, List<LiveAttribute>> m_liveModelAttributes;

        public AttributeVerifier(LPIModelData modelData)
        {
            m_modelData = modelData;
            // Sorting happens here, so the collections in modelData must already be filled; later
            // changes to them are not seen by the verifier.
            m_outgoingAttributesByLorvilorType = sortOutgoingAttributes();
        }

        private Dictionary<string, List<Tuple<Type, string, LPIAttribute>>> sortOutgoingAttributes()
        {
            // Several model types share one key, so for example both material types land in one
            // bucket and their names are checked against each other for repeats.
            Dictionary<Type, string> keyByType = new Dictionary<Type, string>
            {
                [typeof(LPIIsotropicMaterial)] = AttributeVerifier.ISOTROPIC_MATERIAL,
                [typeof(LPILibraryMaterial)] = AttributeVerifier.ISOTROPIC_MATERIAL,
                [typeof(LPIParametricSection)] = AttributeVerifier.SECTION,
                [typeof(LPIArbitrarySection)] = AttributeVerifier.SECTION,
                [typeof(LPILibrarySection)] = AttributeVerifier.SECTION,
                [typeof(LPILineMesh)] = AttributeVerifier.LINE_MESH,
                [typeof(LPISurfaceMesh)] = AttributeVerifier.SURFACE_MESH,
                [typeof(LPIVolumeMesh)] = AttributeVerifier.VOLUME_MESH,
                [typeof(LPIGeometricLine)] = AttributeVerifier.LINE_GEOMETRIC,
                [typeof(LPIGeometricSurface)] = AttributeVerifier.SURFACE_GEOMETRIC,
                [typeof(LPIConcentratedPointLoad)] = AttributeVerifier.LOADING,
                [typeof(LPIGlobalDistributedLineLoad)] = AttributeVerifier.LOADING,
                [typeof(LPIGlobalDistributedAreaLoad)] = AttributeVerifier.LOADING,
                [typeof(LPISupport)] = AttributeVerifier.STRUCTURAL_SUPPORT,

                [typeof(LPIActivate)] = AttributeVerifier.ACTIVATE,
                [typeof(LPIDeactivate)] = AttributeVerifier.DEACTIVATE
            };

            // Every category is created up front so the indexer at the Add call cannot throw, and
            // so the STRUCTURAL_SUPPORT, LOADING and SECTION lookups in
            // findConflictingAttributesWithLiveModel always find a list.
            Dictionary<string, List<Tuple<Type, string, LPIAttribute>>> outgoingAttributesByLorvilorType =
            new Dictionary<string, List<Tuple<Type, string, LPIAttribute>>>
            {
                [AttributeVerifier.ISOTROPIC_MATERIAL] = new List<Tuple<Type, string, LPIAttribute>>(),
                [AttributeVerifier.SECTION] = new List<Tuple<Type, string, LPIAttribute>>(),
                [AttributeVerifier.LINE_GEOMETRIC] = new List<Tuple<Type, string, LPIAttribute>>(),
                [AttributeVerifier.SURFACE_GEOMETRIC] = new List<Tuple<Type, string, LPIAttribute>>(),
                [AttributeVerifier.LINE_MESH] = new List<Tuple<Type, string, LPIAttribute>>(),
                [AttributeVerifier.SURFACE_MESH] = new List<Tuple<Type, string, LPIAttribute>>(),
                [AttributeVerifier.VOLUME_MESH] = new List<Tuple<Type, string, LPIAttribute>>(),
                [AttributeVerifier.LOADING] = new List<Tuple<Type, string, LPIAttribute>>(),
                [AttributeVerifier.STRUCTURAL_SUPPORT] = new List<Tuple<Type, string, LPIAttribute>>(),

                [AttributeVerifier.ACTIVATE] = new List<Tuple<Type, string, LPIAttribute>>(),
                [AttributeVerifier.DEACTIVATE] = new List<Tuple<Type, string, LPIAttribute>>()
            };

            // All listed collections are flattened into one sequence; Cast<LPIAttribute> throws
            // InvalidCastException if any element is not an LPIAttribute. Elements whose type maps
            // to no key, possibly including coordinate systems and tendon profiles, are skipped
            // below.
            foreach (LPIAttribute att in new List<IEnumerable<LPIUniqueIdObject>>
                                         {
                                                m_modelData.supports,
                                                m_modelData.loads,
                                                m_modelData.meshes,
                                                m_modelData.sections,
                                                m_modelData.materials,
                                                m_modelData.geometricAttributes,
                                                m_modelData.surfaceGeometricAttributes,
                                                m_modelData.localCoordinateSystems,
                                                m_modelData.tendonProfiles,
                                                m_modelData.activateDeactivateAttributes
                                         }.SelectMany(x => x.Cast<LPIAttribute>().ToList()))
            {
                Type lpiType = att.GetType();

                // An exact type match is tried first. Otherwise the first key that is a base class
                // or interface of the runtime type is used, so if two keys qualify, the
                // dictionary's key order decides between them.
                if (!keyByType.ContainsKey(lpiType))
                {
                    // Not a one-to-one mapping to a LORVILOR type.

                    // Try to find whether att can be assigned to a LORVILOR type.
                    var compatibleBaseType = keyByType.Keys.FirstOrDefault(t => t.IsAssignableFrom(lpiType));

                    // If compatibleBaseType is null, then att does not map to a LORVILOR type, and we can continue the loop.
                    if (compatibleBaseType == null)
                    {
                        continue;
                    }

                    // Otherwise, we use the found base type to look up the type.
                    lpiType = compatibleBaseType;
                }

                // Here we should be sure that lpiType is in the dictionary.
                var lorvilorType = keyByType[lpiType];
                // The tuple records the matched key type, so a subclass of LPISupport is recorded
                // as typeof(LPISupport).
                outgoingAttributesByLorvilorType[lorvilorType].Add(Tuple.Create(lpiType, att.name, att));
            }

            return outgoingAttributesByLorvilorType;
        }

        /// <summary>
        /// Returns the mapped type of every entry whose name is null or empty, once per such entry,
        /// so a type can appear more than once. Names that are only whitespace are not caught. The
        /// result is empty when every name is set.
        /// </summary>
        public List<Type> getEmptyAttributeNames()
        {
            List<Type> emptyAttributeTypes = new List<Type>();

            foreach (var type in m_outgoingAttributesByLorvilorType)
            {
                IEnumerable<Type> typesOfEmptyEntries = type.Value
                    .Where((entry) => 
                          {
                              return string.IsNullOrEmpty(entry.Item2);
                          })
                    .Select((entry) => entry.Item1);

                emptyAttributeTypes.AddRange(typesOfEmptyEntries);
            }

            return emptyAttributeTypes;
        }

        /// <summary>
        /// Groups each bucket by name using the default case-sensitive comparer, so names clash
        /// only within one category. For example, a parametric and a library section both named
        /// "S1" give ("S1", [LPIParametricSection, LPILibrarySection]), but "S1" and "s1" do not
        /// clash here. Null names group together as well.
        /// </summary>
        public List<Tuple<string, IEnumerable<Type>>> getConflictingOutgoingAttributeNames()
        {
            List<Tuple<string, IEnumerable<Type>>> conflictingAttributeNames = new List<Tuple<string, IEnumerable<Type>>>();

            foreach (var type in m_outgoingAttributesByLorvilorType)
            {
                var namesAndConflictingNames = type.Value.GroupBy((entry) => entry.Item2)
                    .Where((g) => 
                          {
                              return g.Count() > 1;
                          })
                    .Select((g) => 
                           {
                               // The inner Select is deferred, so the type sequence in each tuple
                               // is evaluated only when a caller enumerates it.
                               return Tuple.Create(g.Key, g.Select((tup) => tup.Item1));
                           });

                conflictingAttributeNames.AddRange(namesAndConflictingNames);
            }

            return conflictingAttributeNames;
        }

        /// <summary>
        /// Classifies every support, load and section in the modeller database into a
        /// LiveAttributeType, reading values through late-bound calls on the dynamic modeller. Each
        /// result keeps the raw database object and its name.
        /// </summary>
        private Dictionary<string, List<LiveAttribute>> getLiveModelAttributes(dynamic modeller)
        {
            // For now, we only need supports, loads, and sections, so we will only get these.
                
            Dictionary<string, List<LiveAttribute>> liveModelAttributes = new Dictionary<string, List<LiveAttribute>>
            {
                [STRUCTURAL_SUPPORT] = new List<LiveAttribute>(),
                [LOADING] = new List<LiveAttribute>(),
                [SECTION] = new List<LiveAttribute>()
            };

            var db = modeller.db;

            // This is the raw data.
            object[] supportAttributes = db.getAttributes(STRUCTURAL_SUPPORT);

            // A support counts as sprung if any of these six freedom values exists and reads "S"
            // after Convert.ToString; the scan stops at the first one found.
            var supportTranslational = new string[] { "U","V","W" };

            var supportRotational = new string[] { "THX","THY","THZ" };

            foreach (dynamic att in supportAttributes)
            {
                bool hasSprings = false;

                // Filter to figure out whether the support has springs.
                foreach (string attName in supportTranslational.Concat(supportRotational))
                {
                    if (att.existsValue(attName))
                    {
                        if (Convert.ToString(att.getValue(attName)) == "S")
                        {
                            // Found a spring in one of the freedoms.
                            hasSprings = true;
                            break;
                        }
                    }
                }

                // For a sprung support, the type stays Undefined when springType is missing or
                // holds an unmatched value. For a sprung outgoing support of the same name, that
                // reports a conflict.
                LiveAttributeType type = LiveAttributeType.Undefined;

                if (!hasSprings)
                {
                    type = LiveAttributeType.SupportNoSprings;
                }
                else
                {
                    // If the support has springs, we have to figure out the spring distribution type.

                    // If no spring type has been specified, the type stays undefined.
                    if (att.existsValue("springType"))
                    {
                        string springType = Convert.ToString(att.getValue("springType"));

                        // Matching is exact and case-sensitive: "Total" maps to point springs,
                        // "Length" to line springs and "Area" to area springs.
                        switch (springType)
                        {
                            case "Total":
                                type = LiveAttributeType.SupportWithSpringsPoint;
                                break;
                            case "Length":
                                type = LiveAttributeType.SupportWithSpringsLine;
                                break;
                            case "Area":
                                type = LiveAttributeType.SupportWithSpringsArea;
                                break;
                        }
                    }
                }

                LiveAttribute supportLiveAttribute = new LiveAttribute(type, att.getName(), att);

                liveModelAttributes[STRUCTURAL_SUPPORT].Add(supportLiveAttribute);
            }

            // This is the raw data.
            object[] loadAttributes = db.getAttributes(LOADING);

            foreach (dynamic att in loadAttributes)
            {
                LiveAttributeType type = LiveAttributeType.Undefined;

                // This will be the raw data regardless of which type of load is used.
                string att_type = att.getSubType();

                // Any subtype other than the two named here becomes
                // LoadingDistributedNotSupported. A "Global Distributed Load" whose "type" value
                // is missing or unmatched stays Undefined.
                switch (att_type)
                {
                    case "Concentrated Load":
                        type = LiveAttributeType.LoadingConcentratedPoint;
                        break;

                    case "Global Distributed Load":
                        if (att.existsValue("type"))
                        {
                            // This is a direct string cast, unlike the Convert.ToString used for
                            // supports, so the value must be a string at runtime or the binder
                            // throws.
                            switch ((string)att.getValue("type"))
                            {
                                case "Length":
                                    type = LiveAttributeType.LoadingDistributedLine;
                                    break;
                                case "Area":
                                    type = LiveAttributeType.LoadingDistributedArea;
                                    break;
                                default:
                                    type = LiveAttributeType.Undefined;
                                    break;
                            }
                        }
                        break;

                    default:
                        type = LiveAttributeType.LoadingDistributedNotSupported;
                        break;
                }
                
                LiveAttribute loadLiveAttribute = new LiveAttribute(type, att.getName(), att);

                liveModelAttributes[LOADING].Add(loadLiveAttribute);
            }

            // This is the raw data.
            object[] sectionAttributes = db.getAttributes(SECTION);

            foreach (dynamic att in sectionAttributes)
            {
                LiveAttributeType type = LiveAttributeType.Undefined;

                if (att.existsValue("Type"))
                {
                    // Type is PARAMETRIC if it is other than 0, and ARBITRARY otherwise.
                    if ((int)att.getValue("Type") == 0)
                    {
                        type = LiveAttributeType.SectionArbitrary;
                    }
                    else
                    {
                        type = LiveAttributeType.SectionParametric;
                    }
                }

                LiveAttribute sectionLiveAttribute = new LiveAttribute(type, att.getName(), att);

                liveModelAttributes[SECTION].Add(sectionLiveAttribute);
            }

            return liveModelAttributes;
        }

        /// <summary>
        /// Returns (outgoing attribute, its name) for each same-named live attribute whose kind
        /// disagrees with the outgoing one. It throws InvalidOperationException first if any name
        /// repeats within a category, so that each live name matches at most one outgoing entry.
        /// </summary>
        internal List<Tuple<LPIAttribute, string>> findConflictingAttributesWithLiveModel(dynamic modeller)
        {
            if (getConflictingOutgoingAttributeNames().Count > 0)
            {
                throw new InvalidOperationException("Cannot proceed if the model data contains conflicting attribute names.");
            }

            List<Tuple<LPIAttribute, string>> conflicts = new List<Tuple<LPIAttribute, string>>();

            // The local function captures conflicts, so every branch below appends to the same
            // list.
            void addConflict(Tuple<Type, string, LPIAttribute> source)
            {
                conflicts.Add(Tuple.Create(source.Item3, source.Item2));
            }

            if (m_liveModelAttributes == null)
            {
                m_liveModelAttributes = getLiveModelAttributes(modeller);
            }

            foreach (var liveModelTypeAndLiveModelAttributes in m_liveModelAttributes)
            {
                string liveModelType = liveModelTypeAndLiveModelAttributes.Key;

                foreach (var liveAttribute in liveModelTypeAndLiveModelAttributes.Value)
                {
                    // Names are matched case-insensitively, while the repeat check above is
                    // case-sensitive, so if "A" and "a" share a bucket, only the first in list
                    // order is compared. Live attributes with no outgoing match, and outgoing ones
                    // with no live match, are ignored.
                    var outgoingAttributeInformation = m_outgoingAttributesByLorvilorType[liveModelType]
                        .FirstOrDefault(a => string.Equals(a.Item2, liveAttribute.name, StringComparison.InvariantCultureIgnoreCase ));

                    if (outgoingAttributeInformation != null)
                    {
                        var outgoingAttribute = outgoingAttributeInformation.Item3;
                        // An outgoing support without springs never conflicts, whatever the live
                        // type. For example, an outgoing TOTAL_BY_LENGTH support against a live
                        // support with springType "Total" (SupportWithSpringsPoint) is reported.
                        if (outgoingAttribute is LPISupport support)
                        {
                            if (!support.hasSpring)
                            {
                                continue;
                            }

                            switch (liveAttribute.type)
                            {
                                case LiveAttributeType.Undefined:
                                case LiveAttributeType.SupportNoSprings:
                                    addConflict(outgoingAttributeInformation);
                                    break;
                                case LiveAttributeType.SupportWithSpringsPoint:
                                    if (support.springDistributionType != LPISupportSpringDistribution.TOTAL)
                                    {
                                        addConflict(outgoingAttributeInformation);
                                    }
                                    break;
                                case LiveAttributeType.SupportWithSpringsLine:
                                    if (support.springDistributionType != LPISupportSpringDistribution.TOTAL_BY_LENGTH)
                                    {
                                        addConflict(outgoingAttributeInformation);
                                    }
                                    break;
                                case LiveAttributeType.SupportWithSpringsArea:
                                    if (support.springDistributionType != LPISupportSpringDistribution.TOTAL_BY_AREA)
                                    {
                                        addConflict(outgoingAttributeInformation);
                                    }
                                    break;
                                // Live supports are only ever given Undefined, SupportNoSprings or
                                // one of the three spring types, so reaching default needs a type
                                // that getLiveModelAttributes does not assign to supports.
                                default:
                                    throw new NotSupportedException();
                            }
                        }

                        // IsAssignableFrom lets subclasses of the expected load class pass. A live
                        // load that is Undefined or not supported conflicts with any outgoing load
                        // of the same name.
                        if (outgoingAttribute is LPILoad load)
                        {
                            switch (liveAttribute.type)
                            {
                                case LiveAttributeType.LoadingConcentratedPoint:
                                    if (!typeof(LPIConcentratedPointLoad).IsAssignableFrom(load.GetType()))
                                    {
                                        addConflict(outgoingAttributeInformation);
                                    }
                                    break;
                                case LiveAttributeType.LoadingDistributedLine:
                                    if (!typeof(LPIGlobalDistributedLineLoad).IsAssignableFrom(load.GetType()))
                                    {
                                        addConflict(outgoingAttributeInformation);
                                    }
                                    break;
                                case LiveAttributeType.LoadingDistributedArea:
                                    if (!typeof(LPIGlobalDistributedAreaLoad).IsAssignableFrom(load.GetType()))
                                    {
                                        addConflict(outgoingAttributeInformation);
                                    }
                                    break;
                                case LiveAttributeType.Undefined:
                                case LiveAttributeType.LoadingDistributedNotSupported:
                                    addConflict(outgoingAttributeInformation);
                                    break;
                                default:
                                    throw new NotSupportedException();
                            }
                        }

                        // An outgoing section whose type derives from neither LPIArbitrarySection
                        // nor LPIParametricSection conflicts with any live section of the same
                        // name, whether arbitrary or parametric.
                        if (outgoingAttribute is LPISection section)
                        {
                            switch (liveAttribute.type)
                            {
                                case LiveAttributeType.SectionArbitrary:
                                    if (!typeof(LPIArbitrarySection).IsAssignableFrom(section.GetType()))
                                    {
                                        addConflict(outgoingAttributeInformation);
                                    }
                                    break;
                                case LiveAttributeType.SectionParametric:
                                    if (!typeof(LPIParametricSection).IsAssignableFrom(section.GetType()))
                                    {
                                        addConflict(outgoingAttributeInformation);
                                    }
                                    break;
                                case LiveAttributeType.Undefined:
                                    addConflict(outgoingAttributeInformation);
                                    break;
                                default:
                                    throw new NotSupportedException();
                            }
                        }
                    }
                }
            }

            return conflicts;
        }

        /// <summary>
        /// Collects the referred attributes of volume, surface, line and point members and drops
        /// repeats as LPIReferredAttribute's equality defines them. It then asks the modeller
        /// database whether each one exists. It does not use the live-attribute cache and queries
        /// the modeller on every call.
        /// </summary>
        internal List<LPIReferredAttribute> getReferredAttributesNotInLiveModel(dynamic modeller)
        {
            List<LPIReferredAttribute> idsNotInModel = new List<LPIReferredAttribute>();

            List<LPIMember> members = new List<LPIMember>();
            members.AddRange(m_modelData.volumeMembers);
            members.AddRange(m_modelData.surfaceMembers);
            members.AddRange(m_modelData.lineMembers);
            members.AddRange(m_modelData.pointMembers);

            var referredAttributes = members.SelectMany(m => m.referredAttributes).ToHashSet();

            foreach (LPIReferredAttribute att in referredAttributes)
            {
                try
                {
                    // Thanks to the exception filter, only COM errors whose message contains "is
                    // not recognised" are turned into a readable error naming the attribute type
                    // and the component. All other COM errors pass through unchanged.
                    if (!modeller.db().existsAttribute(att.type, att.name))
                    {
                        idsNotInModel.Add(att);
                    }
                }
                catch (System.Runtime.InteropServices.COMException e) when (e.Message.Contains("is not recognised"))
                {
                    throw new Common.Exceptions.LiveLinkUserReadableException("Attribute type " + att.type + 
                        " used in a " + Components.ReferAttributeComponent.COMPONENT_LONG_NAME + 
                        " component is not a valid LORVILOR attribute type.");
                }
            }

            // Attributes come back in hash-set enumeration order; the list is empty when every
            // referred attribute exists.
            return idsNotInModel;
        }
    }
}
