using BIMExport;
using BIMExport.Common.Enums;
using BIMExport.LPIModelObjects;
using Grasshopper;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using pelrora.Common;
using pelrora.CustomControls;
using pelrora.CustomControls.UndoRedo;
using pelrora.Goos;
using pelrora.Parameters;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace pelrora.Components
{
	/// <summary>
	/// Builds a parametric section from a type and subtype dropdown. The number inputs after Name
	/// are added and removed to match the parameters that the selected section type expects.
	/// </summary>
	public class ParametricSectionComponent : LorvilorComponent, IGH_VariableParameterComponent
	{
		public static readonly string COMPONENT_LONG_NAME = "Parametric section";
		const string STORED_SECTION_TYPE = "Stored_SectionType";
		const string STORED_SECTION_SUBTYPE = "Stored_SectionSubType";
		CustomDropdownListControl m_typeList;
		CustomDropdownListControl m_subtypeList;
		/// <summary>
		/// The parameter types the current number inputs were built for. They are compared with the
		/// newly selected section's types to decide which inputs to keep.
		/// </summary>
		LPIParametricSectionParameterType[] m_expectedParameterTypes;
		/// <summary>
		/// Set only during base.Read in Read.
		/// </summary>
		bool m_wasCalledFromRead = false;

		#region Custom constructors

		public ParametricSectionComponent()
			: base(COMPONENT_LONG_NAME, "ParamSect", "Define a parametric section.", "LORVILOR", "2.Attributes")
		{
		}

		#endregion

		#region Overrides

		public override GH_Exposure Exposure
		{
			get { return GH_Exposure.tertiary; }
		}
		protected override Bitmap Icon
		{
			get
			{
				return Properties.Resources.parametric_section;
			}
		}
		public override Guid ComponentGuid
		{
			get { return new Guid("ba1f4e8b-5d05-4444-9d2b-6fcb3b296bc5"); }
		}
		public override string pdfDestinationName
		{
			get
			{
				return "nd_parametric_section";
			}
		}
		public override void AddedToDocument(GH_Document document)
		{
			if (Instances.ActiveCanvas != null)
			{
				// The scale factor is initialized only when a canvas is active.
				CustomControlGraphics.initScaleFactor(Instances.ActiveCanvas);
			}
			base.AddedToDocument(document);
		}
		public override void RemovedFromDocument(GH_Document document)
		{
			attributes.layoutControl.Dispose();
			base.RemovedFromDocument(document);
		}

		//Inputs
		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			pManager.AddTextParameter("Name", "N", "Section name.", GH_ParamAccess.item);
			// Name is optional, so a section can be created without one.
			pManager[0].Optional = true;
		}
		//Outputs
		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddParameter(new SectionParameter(), "Section", "Sec", "Parametric section for line members.", GH_ParamAccess.item);
			pManager.AddNumberParameter("Area", "A", "Section area.", GH_ParamAccess.item);
		}
		//The guts
		protected override void SolveInstance(IGH_DataAccess DA)
		{
			LPIParametricSectionParameterType[] expectedParameterTypes = getExpectedParameterTypes();
			//Validate and retrieve name
			string name = "";
			if (DA.GetData(0, ref name))
			{
				// An empty or whitespace name is rejected only when one is supplied. If the input
				// has no data, the section is built with an empty name.
				if (String.IsNullOrWhiteSpace(name))
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Name cannot be empty.");
					return;
				}
			}
			//Retrieve parameters
			double[] parameters = new double[expectedParameterTypes.Length];
			bool[] parameterWasSpecified = new bool[expectedParameterTypes.Length];
			for (int i = 0; i < expectedParameterTypes.Length; i++)
			{
				// Input 0 is Name, so section parameter i is read from input i + 1. This assumes
				// the inputs were built from the same expected types.
				if (DA.GetData(i + 1, ref parameters[i]))
				{
					parameterWasSpecified[i] = true;
				}
				else
				{
					// A missing optional parameter stays 0 and is marked unspecified. A missing
					// required one ends the solution with no output.
					if (LPIParametricSection.parameterIsOptional(getCurrentSectionType(), expectedParameterTypes[i]))
					{ 
						parameterWasSpecified[i] = false;
						continue;
					}
					else
					{
						return;
					}
				}
			}
			bool parametersRangeCheck = true;
			for(int i = 0; i < parameters.Length; i++)
			{
				// Only negative values are rejected; zero passes. Every negative parameter is
				// reported before returning, not just the first.
				if(parameters[i] < 0)
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Error, string.Format("Parameter {0} must be a positive number.", expectedParameterTypes[i]));
					parametersRangeCheck = false;
				}
			}
			if (!parametersRangeCheck)	return;

			//Create section!
			LPIParametricSection section = null;
			Type sectionType = getCurrentSectionType();

			//Rectangular
			if (sectionType == typeof(LPIParametricSectionRectangularSolid))
			{
				section = new LPIParametricSectionRectangularSolid(name, parameters[0], parameters[1]);
			}
			else if (sectionType == typeof(LPIParametricSectionRectangularHollow))
			{
				section = new LPIParametricSectionRectangularHollow(name, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4]);
			}
			//Circular
			else if (sectionType == typeof(LPIParametricSectionCircularSolid))
			{
				section = new LPIParametricSectionCircularSolid(name, parameters[0]);
			}
			else if (sectionType == typeof(LPIParametricSectionCircularHollow))
			{
				section = new LPIParametricSectionCircularHollow(name, parameters[0], parameters[1]);
			}
			else if (sectionType == typeof(LPIParametricSectionEllipticalHollow))
			{
				section = new LPIParametricSectionEllipticalHollow(name, parameters[0], parameters[1], parameters[2]);
			}
			//"I" Shaped
			else if (sectionType == typeof(LPIParametricSectionI))
			{
				section = new LPIParametricSectionI(name, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4]);
			}
			else if (sectionType == typeof(LPIParametricSectionITapered))
			{
				// Index 6 is optional for this section. An unspecified optional parameter is left
				// at 0 in parameters, so the default of 90 is substituted explicitly.
				if (!parameterWasSpecified[6])
					section = new LPIParametricSectionITapered(name, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4], parameters[5], 90d);
				else
					section = new LPIParametricSectionITapered(name, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4], parameters[5], parameters[6]);
			}
			else if (sectionType == typeof(LPIParametricSectionIUnequal))
			{
				section = new LPIParametricSectionIUnequal(name, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4], parameters[5], parameters[6]);
			}
			//"T" Shaped
			else if (sectionType == typeof(LPIParametricSectionT))
			{
				section = new LPIParametricSectionT(name, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4]);
			}
			else if (sectionType == typeof(LPIParametricSectionTTapered))
			{
				if (!parameterWasSpecified[6])
					section = new LPIParametricSectionTTapered(name, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4], parameters[5], 90d);
				else
					section = new LPIParametricSectionTTapered(name, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4], parameters[5], parameters[6]);
			}
			//"L" shaped
			else if (sectionType == typeof(LPIParametricSectionL))
			{
				section = new LPIParametricSectionL(name, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4], parameters[5]);
			}
			else if (sectionType == typeof(LPIParametricSectionLExternalRadius))
			{
				section = new LPIParametricSectionLExternalRadius(name, parameters[0], parameters[1], parameters[2], parameters[3]);
			}
			//"C" shaped
			else if (sectionType == typeof(LPIParametricSectionC))
			{
				section = new LPIParametricSectionC(name, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4]);
			}
			else if (sectionType == typeof(LPIParametricSectionCTapered))
			{
				if (!parameterWasSpecified[6])
					section = new LPIParametricSectionCTapered(name, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4], parameters[5], 90d);
				else
					section = new LPIParametricSectionCTapered(name, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4], parameters[5], parameters[6]);
			}
			else if (sectionType == typeof(LPIParametricSectionCLipped))
			{
				section = new LPIParametricSectionCLipped(name, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4]);
			}
			else if (sectionType == typeof(LPIParametricSectionCExternalRadius))
			{
				section = new LPIParametricSectionCExternalRadius(name, parameters[0], parameters[1], parameters[2], parameters[3]);
			}
			else if (sectionType == typeof(LPIParametricSectionCUnequal))
			{
				section = new LPIParametricSectionCUnequal(name, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4]);
			}
			else if (sectionType == typeof(LPIParametricSectionHat))
			{
				section = new LPIParametricSectionHat(name, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4]);
			}
			//"Z" shaped
			else if (sectionType == typeof(LPIParametricSectionZ))
			{
				section = new LPIParametricSectionZ(name, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4]);
			}
			else if (sectionType == typeof(LPIParametricSectionZLipped))
			{
				section = new LPIParametricSectionZLipped(name, parameters[0], parameters[1], parameters[2], parameters[3], parameters[4], parameters[5]);
			}
			//Polygonal
			else if (sectionType == typeof(LPIParametricSectionHexagonSolid))
			{
				section = new LPIParametricSectionHexagonSolid(name, parameters[0]);
			}
			else if (sectionType == typeof(LPIParametricSectionOctagonSolid))
			{
				section = new LPIParametricSectionOctagonSolid(name, parameters[0]);
			}
			else if (sectionType == typeof(LPIParametricSectionHexagonHollow))
			{
				section = new LPIParametricSectionHexagonHollow(name, parameters[0], parameters[1]);
			}

			// Every type in m_listedSectionTypesSubtypes has a branch above. A new dictionary
			// entry needs a matching branch, otherwise section stays null here.
			if (section.sectionGeometry == null)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Selected section has no available preview.");
			}

			//Assign outputs
			DA.SetData(0, new SectionGoo(section, null, 0d, 0d));
			//Compute area and set in output
			double secArea = Helpers.getSectionArea(section);
			// The area output is left empty unless the computed area is positive.
			if (secArea > 0)
			{
				DA.SetData(1, secArea);
			}
		}
		#endregion

		#region Read-Write 
		public override bool Write(GH_IWriter writer)
		{
			writer.SetString(STORED_SECTION_TYPE, m_typeList.selectedItem);
			writer.SetString(STORED_SECTION_SUBTYPE, m_subtypeList.selectedItem);
			return base.Write(writer);
		}
		public override bool Read(GH_IReader reader)
		{
			CustomControlUndo.stopRecordingUndoActions(attributes.layoutControl);
			try
			{
				string type = reader.GetString(STORED_SECTION_TYPE);
				string subtype = reader.GetString(STORED_SECTION_SUBTYPE);
				updateControls(type, subtype);
				// The expected types are set to match the restored dropdowns before base.Read, so
				// later CreateParameter and VariableParameterMaintenance calls index the right
				// list.
				m_expectedParameterTypes = getExpectedParameterTypes();
			}
			catch { }
			// The flag is true only while base.Read runs, so VariableParameterMaintenance does
			// nothing during it. It is cleared afterwards so later dropdown changes rebuild the
			// inputs again.
			m_wasCalledFromRead = true;
			CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
			bool result = base.Read(reader);
			m_wasCalledFromRead = false;
			return result;
		}

		#endregion

		#region Other methods

		/// <summary>
		/// When selectItem throws InvalidOperationException for a name that is not listed, the
		/// first item is used instead. The component is then redrawn and solved again.
		/// </summary>
		void updateControls(string type, string subtype)
		{
			try
			{
				m_typeList.selectItem(type);
			}
			catch (InvalidOperationException)
			{
				m_typeList.selectedIndex = 0;
			}
			try
			{
				m_subtypeList.selectItem(subtype);
			}
			catch (InvalidOperationException)
			{
				m_subtypeList.selectedIndex = 0;
			}
			this.forceRender();
			this.forceSolution();
		}
		#endregion

		#region Sections widgets management
		/// <summary>
		/// The key is the pair of type and subtype labels shown in the two dropdowns. These labels
		/// are also written to saved files, so renaming one stops older files from restoring that
		/// selection.
		/// </summary>
		readonly Dictionary<(string, string), Type> m_listedSectionTypesSubtypes = new Dictionary<(string, string), Type>()
		{
			//Solid & hollow rectangular
			{ ("Rectangular", "Solid"), typeof(LPIParametricSectionRectangularSolid) },
			{ ("Rectangular", "Hollow"), typeof(LPIParametricSectionRectangularHollow) },
			//Circular, solid & hollow, and "elliptical" hollow
			{ ("Circular", "Solid"), typeof(LPIParametricSectionCircularSolid) },
			{ ("Circular", "Hollow"), typeof(LPIParametricSectionCircularHollow) },
			{ ("Circular", "Elliptical hollow"), typeof(LPIParametricSectionEllipticalHollow) },
			//I, standard, tapered, and unequal
			{ ("I", "Standard"), typeof(LPIParametricSectionI) },
			{ ("I", "Tapered"), typeof(LPIParametricSectionITapered) },
			{ ("I", "Unequal"), typeof(LPIParametricSectionIUnequal) },
			//T, standard and tapered
			{ ("T", "Standard"), typeof(LPIParametricSectionT) },
			{ ("T", "Tapered"), typeof(LPIParametricSectionTTapered) },
			//L, standard and external radius
			{ ("L", "Standard"), typeof(LPIParametricSectionL) },
			{ ("L", "External radius"), typeof(LPIParametricSectionLExternalRadius) },
			//C, standard, tapered, lipped, external radius, unequal, and hat
			{ ("C", "Standard"), typeof(LPIParametricSectionC) },
			{ ("C", "Tapered"), typeof(LPIParametricSectionCTapered) },
			{ ("C", "Lipped"), typeof(LPIParametricSectionCLipped) },
			{ ("C", "External radius"), typeof(LPIParametricSectionCExternalRadius) },
			{ ("C", "Unequal"), typeof(LPIParametricSectionCUnequal) },
			{ ("C", "Hat"), typeof(LPIParametricSectionHat) },
			//Z, standard and lipped
			{ ("Z", "Standard"), typeof(LPIParametricSectionZ) },
			{ ("Z", "Lipped"), typeof(LPIParametricSectionZLipped) },
			//Polygonal sections
			{ ("Polygonal", "Hexagonal solid"), typeof(LPIParametricSectionHexagonSolid) },
			{ ("Polygonal", "Hexagonal hollow"), typeof(LPIParametricSectionHexagonHollow) },
			{ ("Polygonal", "Octagonal solid"), typeof(LPIParametricSectionOctagonSolid) }
		};

		public override void CreateAttributes()
		{
			m_attributes = new CustomControlsAttributes(this);
			//Add section type label first, right above dropdown menu
			attributes.layoutControl.addRow(1);
			CustomLabelControl lblType = new CustomLabelControl("lblType", 20, 20, "Type") { fillParent = true, title = true };
			lblType.font = GH_FontServer.StandardBold;
			lblType.horizontalAlign = StringAlignment.Center;
			lblType.tooltip = new CustomControlTooltip("Type menu", "Type selection for parametric sections.");
			attributes.layoutControl.addControl(0, 0, lblType, TableLayoutJustify.Center);

			//Add section type
			attributes.layoutControl.addRow(1);
			m_typeList = new CustomDropdownListControl("cboType") { fillParent = true };
			// One dropdown item per distinct type label. Subtypes are filled per type in
			// typeSelectionChanged.
			var sectionTypes = m_listedSectionTypesSubtypes.GroupBy(kv => kv.Key.Item1);

			foreach (var type in sectionTypes)
			{
				m_typeList.addItem(type.Key);
			}
			m_typeList.tooltip = new CustomControlTooltip("Type droplist", "Select a parametric section type.");
			m_typeList.SelectedIndexChanged += typeSelectionChanged;
			attributes.layoutControl.addControl(1, 0, m_typeList, TableLayoutJustify.Center);

			attributes.layoutControl.addRow(1);
			//Add section subtype
			m_subtypeList = new CustomDropdownListControl("cboSubtype") { fillParent = true };
			m_subtypeList.tooltip = new CustomControlTooltip("Subtype droplist", "Select a parametric section subtype.");
			attributes.layoutControl.addControl(2, 0, m_subtypeList, TableLayoutJustify.Center);

			//Set defaults
			m_subtypeList.SelectedIndexChanged += subTypeSelectionChanged;
			m_typeList.selectedIndex = 0;
			CustomControlUndo.startRecordingUndoActions(attributes.layoutControl);
		}

		void typeSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
		{
			m_subtypeList.clearItems();
			foreach (var t in m_listedSectionTypesSubtypes.ToLookup(t => t.Key.Item1, t => t.Key.Item2)[m_typeList.selectedItem])
			{
				m_subtypeList.addItem(t);
			}
			// Any type change resets the subtype to its first entry. That fires
			// subTypeSelectionChanged, which rebuilds the inputs for the new section.
			m_subtypeList.selectedIndex = 0;
		}
		void subTypeSelectionChanged(object sender, DropdownListSelectedIndexChangedEventArgs e)
		{
			VariableParameterMaintenance();
			this.forceSolution();
		}

		LPIParametricSectionParameterType[] getExpectedParameterTypes()
		{
			//Retrieve expected parameters from section type found in dictionary using combo box selection:
			return LPIParametricSection.getExpectedParameterTypesForSectionType(getCurrentSectionType());
		}

		Type getCurrentSectionType()
		{
			// Dictionary indexing throws KeyNotFoundException when the selected pair is not
			// listed, for example while the subtype list is still empty.
			return m_listedSectionTypesSubtypes[(m_typeList.selectedItem, m_subtypeList.selectedItem)];
		}
		#endregion

		#region Implementation of IGH_VariableParameterComponent
		//
		// Summary:
		//     Allows you to specify when variable parameters can be inserted.
		//
		// Parameters:
		//   side:
		//     Side the parameter is to be inserted on.
		//
		//   index:
		//     Index to insert the parameter at.
		//
		// Returns:
		//     True if a parameter can be inserted. False if this operation is not
		//     allowed.
		public bool CanInsertParameter(GH_ParameterSide side, int index)
		{
			// Users cannot add inputs through the canvas; they are managed only by
			// VariableParameterMaintenance.
			return false;
		}
		//
		// Summary:
		//     Allows you to specify when variable parameters can be removed.
		//
		// Parameters:
		//   side:
		//     Requested removal side.
		//
		//   index:
		//     Side relative index to remove at.
		//
		// Returns:
		//     True if an element can be removed. False otherwise.
		public bool CanRemoveParameter(GH_ParameterSide side, int index)
		{
			// Users cannot remove inputs through the canvas either.
			return false;
		}
		//
		// Summary:
		//     Creates a new parameter of some kind depending on the side and index.
		//
		// Parameters:
		//   side:
		//     Side to insert the parameter on.
		//
		//   index:
		//     Index to insert the parameter at.
		//
		// Returns:
		//     A new IGH_Param instance that represents a valid parameter at given index. If
		//     the operation is not possible at the requested location, null is returned.
		public IGH_Param CreateParameter(GH_ParameterSide side, int index)
		{
			// index is a position in m_expectedParameterTypes, not in Params.Input, where Name
			// occupies position 0.
			bool optional = LPIParametricSection.parameterIsOptional(getCurrentSectionType(), m_expectedParameterTypes[index]);
			string baseDescription = LPIParametricSection.getParameterDescription(m_expectedParameterTypes[index]);
			var param = new Grasshopper.Kernel.Parameters.Param_Number
			{
				Name = m_expectedParameterTypes[index].ToString(),
				NickName = m_expectedParameterTypes[index].ToString(),
				MutableNickName = false,
				Description = optional ? (baseDescription + ". (optional)") : (baseDescription + "."),
				Access = GH_ParamAccess.item,
				Optional = optional
			};
			return param;
		}
		//
		// Summary:
		//     Destroys a parameter at a requested location.
		//
		// Parameters:
		//   side:
		//     Side to destroy on.
		//
		//   index:
		//     Side relative index to destroy at.
		//
		// Returns:
		//     True if an element was succesfully destroyed, false otherwise.
		//
		// Remarks:
		//     The parameter will be destroyed and its connections will released.
		public bool DestroyParameter(GH_ParameterSide side, int index)
		{
			// Nothing to release here. Removal is done by UnregisterInputParameter in
			// VariableParameterMaintenance.
			return true;
		}
		//
		// Summary:
		//     Component should produce the correct number of parameters after a call to Grasshopper.Kernel.IGH_VariableParameterComponent.VariableParameterMaintenance(),
		//     based on custom types in components like Grasshopper.Kernel.Types.IGH_EditorComponent.
		//     This function will be called immediately after this component has been read
		//     from a file and after any preview properties have been read.
		public void VariableParameterMaintenance()
		{
			//So whenever m_wasCalledFromRead is true, this is called from base.Read, which is basically appending empty parameters at the end of the input parameters collection after reading the instance.
			//This is obviously very wrong since we either want to remove or add parameters, not append them, hence the need for this ugly flag.
			if (!m_wasCalledFromRead)
			{
				LPIParametricSectionParameterType[] expectedParameterTypes = getExpectedParameterTypes();
				// On the first call there is no previous list. Taking the new one makes
				// consistentCount equal to its full length, so nothing is removed and the Count ==
				// 1 branch below builds every input.
				if (m_expectedParameterTypes == null)
				{
					m_expectedParameterTypes = expectedParameterTypes;
				}
				// consistentCount is the length of the leading run where the old and new parameter
				// types agree. Inputs in that run keep their connections. Example: old [A,B,C],
				// new [A,B,D,E] gives 2, so input 3 (C) is removed and D and E are added as inputs
				// 3 and 4.
				int consistentCount = 0;
				for (int i = 0; i < expectedParameterTypes.Length && i < m_expectedParameterTypes.Length; i++)
				{
					if (m_expectedParameterTypes[i] == expectedParameterTypes[i])
					{
						consistentCount++;
					}
					else
					{
						break;
					}
				}

				//The regular input at index 0 isn't removed from the input collection, so we need to manually maintain inputs if we are adding parameters from scratch.
				if (Params.Input.Count == 1)
				{
					for (int i = 0; i < expectedParameterTypes.Length; i++)
					{
						Params.RegisterInputParam(CreateParameter(GH_ParameterSide.Input, i));
					}
				}

				//Destroy any inconsistent input variable parameter.
				for (int i = Params.Input.Count - 1; i >= 1 + consistentCount; i--)
				{
					//Because variable parameters don't have their own internal volatile data, we first need to tell Grasshopper to remove any reference
					//to the parameter we want to destroy.
					Params.Input[i].Sources.Clear();
					Params.UnregisterInputParameter(Params.Input[i]);
				}

				// This must be updated before appending, because CreateParameter looks up the type
				// by index in m_expectedParameterTypes.
				m_expectedParameterTypes = expectedParameterTypes;
				//Append missing parameters based on section type expected parameters.
				for (int i = consistentCount; i < expectedParameterTypes.Length; i++)
				{
					Params.RegisterInputParam(CreateParameter(GH_ParameterSide.Input, i));
				}
				//Update canvas to make it aware that parameters have changed.
				Params.OnParametersChanged();
			}
		}
		#endregion
	}
}
