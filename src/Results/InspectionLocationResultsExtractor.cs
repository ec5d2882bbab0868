/*
 * Reads analysis results at user-defined inspection points along, across or through model features
 * for one loadcase, and packs them into an InspectionLocationResultsStorage. getResultsInternal
 * drives the work: it turns on scripted-results mode, builds a results set holding the features,
 * sets the active loadset, gets one component set per requested component, and creates a temporary
 * inspection-location attribute through createInspectionLocationAttribute. Each feature is given
 * that attribute, and getInspectionLocationResults reads one value per location for every
 * component, with NaN marking a location that failed. The temporary attribute, the message
 * suppression level and the component sets are restored or released before the storage is built or
 * null is returned.
 */
using BIMExport;
using BIMExport.Logging;
using pelrora.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;


namespace pelrora.Results
{
    /// <summary>
    /// Configured entirely by its constructor; the base class receives the modeller and loadcase
    /// and supplies addMessage, reportOperation, verifyLoadcase, setActiveLoadset and the
    /// cancelOperations flag used below.
    /// </summary>
    class InspectionLocationResultsExtractor : ResultsExtractor<InspectionLocationResultsStorage>
    {
        #region Constants

        /// <summary>
        /// Level passed to modeller.suppressMessages while results are read; the earlier level is
        /// saved and put back afterwards.
        /// </summary>
        private const int SUPPRESS_MESSAGES = 1;

        #endregion
        #region Fields

        /// <summary>
        /// Feature labels; each is added to the show-results set and then visited in order during
        /// extraction.
        /// </summary>
        private object[] m_features;
        private string m_entity;
        /// <summary>
        /// Component names handed to Common.getResultsComponentSets; the keys of the dictionary it
        /// returns become the component part of each result key.
        /// </summary>
        private string[] m_components;
        private DataModels.GHInspectionLocation m_inspectionLocation;
        /// <summary>
        /// Passed to setActiveLoadset; both default to null.
        /// </summary>
        private string m_primaryEntity;
        private string m_primaryComponent;

        #endregion
        #region Constructors

        public InspectionLocationResultsExtractor( dynamic modeller, object[] features, string loadcase, string entity, string[] components, DataModels.GHInspectionLocation inspectionLocation, string primaryEntity = null, string primaryComponent = null ) : base( (object)modeller, loadcase )
        {
            m_features = features;
            m_entity = entity;
            m_components = components;
            m_inspectionLocation = inspectionLocation;
            m_primaryEntity = primaryEntity;
            m_primaryComponent = primaryComponent;
        }

        #endregion
        #region Overrides

        protected override InspectionLocationResultsStorage getResultsInternal()
        {
            dynamic db = modeller.db();
            // Check loadcase has results, abort if analysis has not been run or has failed
            if( !verifyLoadcase() ) return null;

            // Scripted-results mode is switched on before the try, so the finally switches it off
            // on every return inside, including the early null returns.
            db.startUsingScriptedResults();
            try
            {
                // The results context and the show-results set are released by their using blocks
                // on every exit path.
                using( DisposableCom resultsContext = new DisposableCom( modeller.newResultsContext( null ) ) )
                {
                    dynamic resultsCom = resultsContext.comObject;

                    db.getLoadset( loadcase );

                    using( DisposableCom resultsSet = new DisposableCom( resultsCom.getShowResultsSet() ) )
                    {
                        dynamic resultsSetCom = resultsSet.comObject;

                        // Every feature must be in the show-results set before the loadset is
                        // activated and the component sets are requested.
                        foreach( object geometryLabel in m_features ) resultsSetCom.Add( geometryLabel );

                        if( !setActiveLoadset( resultsCom, m_primaryEntity, m_primaryComponent ) ) return null;

                        // Get results sets for the entity component combination
                        Dictionary<string, DisposableCom> resultsComponentSets;
                        try
                        {
                            // Maps component name to a disposable COM set; this method owns them
                            // and disposes them on both later exit paths.
                            resultsComponentSets = Common.getResultsComponentSets( db, m_entity, m_components, "inspection location", resultsCom );
                        }
                        catch( System.Runtime.InteropServices.COMException )
                        {
                            // The warning names the active loadset as reported by the results
                            // context, not the loadcase string.
                            addMessage( MessageSeverity.Warning, string.Format( "Could not get {0} results for the specified features in loadcase {1}", m_entity, resultsCom.getActiveLoadset().getName() ) );
                            return null;
                        }

                        // Saved so that both the failure path below and the normal path can
                        // restore the caller's suppression level.
                        int suppressedMessages = modeller.getMessageSuppression();
                        modeller.suppressMessages( SUPPRESS_MESSAGES );

                        dynamic inspLocnAttribute = createInspectionLocationAttribute( m_inspectionLocation );
                        // Null means creation failed and was already reported, so suppression is
                        // restored and the component sets released before leaving.
                        if( inspLocnAttribute == null )
                        {
                            modeller.suppressMessages( suppressedMessages );
                            foreach( DisposableCom resultComponentSets in resultsComponentSets.Values ) resultComponentSets.Dispose();
                            return null;
                        }

                        // Keyed by feature and component name; each array holds one value per
                        // inspection location, in the order the locations were added to the
                        // attribute.
                        Dictionary<InspectionLocationResultsKey, double[]> resultValues = new Dictionary<InspectionLocationResultsKey, double[]>();

                        // Local storage for inspection locations
                        HashSet<FeatureKey> successfulFeatureLoopOutcomes = new HashSet<FeatureKey>();
                        HashSet<FeatureKey> failedFeatureLoopOutcomesNoResults = new HashSet<FeatureKey>();
                        bool extractionFailed = false;

                        // Extract results for all members in loadcase
                        try
                        {
                            modeller.assignment.setAllDefaults();

                            reportOperation( "Extracting results" );

                            for( int i = 0; i < m_features.Length; i++ )
                            {
                                dynamic geometryLabel = m_features[ i ];
                                FeatureKey geomLabelAsKey = FeatureKey.fromFeature( geometryLabel );
                                
                                // The attribute is assigned once per feature, before any of its
                                // components are read.
                                inspLocnAttribute.assignTo( geometryLabel, modeller.assignment );     

                                foreach( string resultkey in resultsComponentSets.Keys )
                                {
                                    dynamic resultsComponentSetComObject = resultsComponentSets[ resultkey ].comObject;

                                    int componentNumber = resultsComponentSetComObject.getComponentNumber( resultkey );

                                    // With locationCount 3 this returns an array of three values,
                                    // one per location index 0, 1 and 2.
                                    double[] maximaValues = getInspectionLocationResults( resultsComponentSetComObject, componentNumber, geometryLabel, inspLocnAttribute, m_inspectionLocation.locationCount, geomLabelAsKey );

                                    // A row such as [NaN, 2.5, NaN] counts as a result; [NaN, NaN,
                                    // NaN] sends the feature to the failed set instead.
                                    if (maximaValues.Any( d => !double.IsNaN( d ) ) )
                                    {
                                        successfulFeatureLoopOutcomes.Add(geomLabelAsKey);
                                        InspectionLocationResultsKey resultKeyObj = InspectionLocationResultsKey.fromFeature( geometryLabel, resultkey );
                                        resultValues.Add( resultKeyObj, maximaValues );
                                    }
                                    else
                                    {
                                        failedFeatureLoopOutcomesNoResults.Add(geomLabelAsKey);
                                    }


                                }

                                // Cancellation is checked only after a feature has finished all of
                                // its components; any partial results are discarded further down.
                                if( cancelOperations ) break;

                            }
                        }

                        // Catch unexpected issues with extracting results
                        catch (Exception e)
                        {
                            GhLogger.appendLineWithTimestamp(this.GetType().Name + ": Error extracting inspection location results: " + e.Message + "." );
                            addMessage( MessageSeverity.Error, "Error extracting inspection location results: " + e.Message + "." );
                            extractionFailed = true;
                        }

                        // The temporary attribute is removed from every feature and deleted, so it
                        // does not stay in the model database.
                        inspLocnAttribute.deassignFrom( "all" );
                        modeller.db().deleteAttribute( inspLocnAttribute );
                        modeller.suppressMessages( suppressedMessages );

                        foreach (DisposableCom resultComponentSets in resultsComponentSets.Values)
                        {
                            resultComponentSets.Dispose();
                        }

                        if( extractionFailed ) return null;

                        // An empty dictionary means every feature and component pair produced only
                        // NaN.
                        if( !resultValues.Any() )
                        {
                            addMessage(MessageSeverity.Error, "Specified members and entity/component/location configuration yielded no results." );
                            return null;
                        }

                        // The count is of distinct features, and it does not stop the results from
                        // being returned.
                        if( failedFeatureLoopOutcomesNoResults.Any() )
                        {
                            addMessage( MessageSeverity.Warning, string.Format( "{0} feature(s) do not have results for this configuration.", failedFeatureLoopOutcomesNoResults.Count ) );
                        }

                        // Cancellation is checked after cleanup, so the attribute and the
                        // suppression level are already restored.
                        if( cancelOperations ) return null;

                        // Only features with at least one usable value are listed.
                        return new InspectionLocationResultsStorage( resultsCom.getActiveLoadset().getIDAndNameAndDescription(), m_inspectionLocation, successfulFeatureLoopOutcomes.ToArray(), m_entity, m_components, resultValues );
                    }
                }
            }
            // Switch off results mode.
            finally { db.stopUsingScriptedResults(); }
        }

        /// <summary>
        /// Creates a uniquely named inspection-point attribute in the database, sets its inspection
        /// type and distance type from the target geometry, and adds locationCount locations using
        /// U, U and V, or U, V and W distances. Any failure is reported as an error, logged, and
        /// turned into a null return, which makes the caller abort.
        /// </summary>
        private dynamic createInspectionLocationAttribute( DataModels.GHInspectionLocation inspLocn )
        {
            dynamic mod = this.modeller;
            // Tries the base name first, then appends 1, 2 and so on; if tempInspLocn and
            // tempInspLocn1 both exist it returns tempInspLocn2. It throws once the counter passes
            // 999, and the catch below handles that.
            string getUniqueAttributeName()
            {
                string attributeName = "tempInspLocn";
                int iCount = 1;
                string outName = attributeName;
                while ( mod.db().existsAttribute( "inspection location", outName ) )
                {
                    outName = String.Format( "{0}{1}", attributeName, iCount++ );
                    if ( iCount > 999 )
                    {
                        GhLogger.appendLineWithTimestamp(this.GetType().Name + ": Failed to get a unique attribute name for inspection location." );
                        throw new Exception( "Failed to get a unique attribute name for inspection location."  );
                    }
                }
                return outName;
            }

            dynamic inspectionLocationAttribute = null;
            try
            {
                inspectionLocationAttribute = mod.db().createInspectionPoint( getUniqueAttributeName() );

                // Only line inspections take the rigid-zone flag and the line distance type;
                // surfaces and volumes share the other distance type.
                if( inspLocn.target == Common.GeometryType.Line )
                {
                    inspectionLocationAttribute.setInspection("line",
                        BIMExport.GlobalHelpers.getDescription(inspLocn.distanceTypeLines), inspLocn.excludeRigidZones);
                }

                else
                {
                    // Any target that is neither line nor surface is set up as a volume here; the
                    // loop below throws for a target that is none of the three.
                    string inspectionType = inspLocn.target == Common.GeometryType.Surface ? "surface" : "volume";
                    inspectionLocationAttribute.setInspection(inspectionType,
                        BIMExport.GlobalHelpers.getDescription(inspLocn.distanceTypeSurfaceVolumes));
                }

                // The distance arrays used for the target must hold at least locationCount
                // entries; each loop index becomes the location index later passed to
                // getInspLocnResults.
                for ( int i = 0; i < inspLocn.locationCount; i++ )
                {
                    if( inspLocn.target == Common.GeometryType.Line )
                    {
                        inspectionLocationAttribute.addLocation(inspLocn.distancesU[i]);
                    }
                    else if( inspLocn.target == Common.GeometryType.Surface )
                    {
                        inspectionLocationAttribute.addLocation(inspLocn.distancesU[i],inspLocn.distancesV[i]);
                    }
                    else if( inspLocn.target == Common.GeometryType.Volume )
                    {
                        inspectionLocationAttribute.addLocation(inspLocn.distancesU[i],inspLocn.distancesV[i],inspLocn.distancesW[i]);
                    }
                    else
                    {
                        throw new Exception( "Unexpected geometry type. Please contact LORVILOR support." );
                    }
                }
            }
            catch ( Exception e )
            {
                addMessage( MessageSeverity.Error, "Failed to create inspection location for the specified members." );
                GhLogger.appendLineWithTimestamp( this.GetType().Name + ": Error creating inspection location attribute: " + e.Message + "." );
                return null;
            }

            return inspectionLocationAttribute;
        }

        /// <summary>
        /// Asks the component set for one value at each location index from 0 to numLocations - 1.
        /// A failed call records NaN plus a warning that gives that location's distances, so the
        /// array length always equals numLocations and each position matches its location.
        /// </summary>
        private double[] getInspectionLocationResults( dynamic componentSet, int componentNumber, dynamic feature, dynamic inspLocnAttribute, int numLocations, FeatureKey featureKey )
        {
            List<double> inspLocnResult = new List<double>();

            for( int i = 0; i < numLocations; i++ )
            {
                try
                {
                    // DispatchWrapper(null) passes a null IDispatch argument to the COM call, and
                    // the first element of the returned array is taken as the result value.
                    object[] res =
                        componentSet.getInspLocnResults( componentNumber, feature, inspLocnAttribute, i, new DispatchWrapper( null ) );
                    inspLocnResult.Add( Convert.ToDouble( res[ 0 ] ) );
                }
                catch
                {
                    inspLocnResult.Add( double.NaN );
					addMessage(MessageSeverity.Warning, string.Format("Parameter {0} ({1}) of inspection location definition failed to map to member {2}", i, getInspectionVectorString(i), featureKey));
                }
            }

            return inspLocnResult.ToArray();
        }

        /// <summary>
        /// Joins the distances of one location with commas, using the enum order Line &lt; Surface
        /// &lt; Volume to decide how many axes apply; a surface location with U 0.5 and V 0.25
        /// gives "0.5,0.25".
        /// </summary>
        private string getInspectionVectorString(int parameterIndex)
        {
            List<double> result = new List<double>();
            if (m_inspectionLocation.target >= Common.GeometryType.Line)
            {
                result.Add(m_inspectionLocation.distancesU[parameterIndex]);
            }
            if (m_inspectionLocation.target >= Common.GeometryType.Surface)
            {
                result.Add(m_inspectionLocation.distancesV[parameterIndex]);
            }
            if (m_inspectionLocation.target >= Common.GeometryType.Volume)
            {
                result.Add(m_inspectionLocation.distancesW[parameterIndex]);
            }

            return string.Join(",", result);
        }

		#endregion
	}
}
