/*
 * Defines a line-set geometry node. Its line endpoints are indexes into a referenced coordinates
 * node, and color data comes from a referenced colors node. The four properties are created per
 * instance and registered under names that OnPropertyChanged compares as strings, so a change to
 * any of them marks the visual as changed. Validate adds type checks on both references and range
 * checks on the coordinate indexes, and each group runs only when its flag is requested.
 */
using Jalnetia.Math;
using Jalnetia.Input;

namespace Jalnetia.Core.Visuals
{
	[Node]
	public class IndexedLineSetNode : GeometryNode
	{
		private ReferenceProperty m_coordinates;
		private ReferenceProperty m_colors;
		private SimpleListProperty<int> m_coordinateIndexes;
		private SimpleListProperty<int> m_colorIndexes;

		/// <summary>
		/// Both constructors call this. The name strings passed here must match the ones tested in
		/// OnPropertyChanged, or edits to a renamed property would no longer increment the visual
		/// age.
		/// </summary>
		private void ConstructInit()
		{
			m_coordinateIndexes = new SimpleListProperty<int>(this, "CoordinateIndexes");
			m_colorIndexes = new SimpleListProperty<int>(this, "ColorIndexes");

			m_coordinates = new ReferenceProperty(this, "Coordinates");
			m_colors = new ReferenceProperty(this, "Colors");
			
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public IndexedLineSetNode()
		{
			ConstructInit();
		}

		public IndexedLineSetNode(string name)
			: base(name)
		{
			ConstructInit();
		}

		/// <summary>
		/// Describes the coordinates for the line endpoints.
		/// </summary>
		[Property]
		public ReferenceProperty Coordinates
		{
			get
			{
				return m_coordinates;
			}
		}

		/// <summary>
		/// Colors per line, or vertex for per line coloring
		/// </summary>
		[Property]
		public ReferenceProperty Colors
		{
			get
			{
				return m_colors;
			}
		}

		/// <summary>
		/// Points to coordinate vector of each line
		/// Each entry is a group of vector indexes. There are
		/// (Count - 1) Lines per entry..
		/// </summary>
		[Property]
		public SimpleListProperty<int> CoordinateIndexes
		{
			get
			{
				return m_coordinateIndexes;
			}
		}

		[Property]
		public SimpleListProperty<int> ColorIndexes
		{
			get
			{
				return m_colorIndexes;
			}
		}


		protected override void OnPropertyChanged(NodePropertyChangedEventArgs e)
		{
			// The base handling runs first, then a change to any of the four geometry properties
			// increments the visual age.
			base.OnPropertyChanged(e);
			if (e.PropertyName == "Coordinates" || 
				e.PropertyName == "Colors" || 
				e.PropertyName == "ColorIndexes" || 
				e.PropertyName == "CoordinateIndexes")
			{
				IncrementVisualAge();
			}
		}
		
		public override ValidationResult Validate(ValidateTypes flag)
		{			
			ValidationResult result = base.Validate(flag);
		
			// A null reference passes this check; only a set reference to the wrong node type is
			// reported.
			if ((flag & ValidateTypes.ReferenceProperties) != ValidateTypes.None)
			{
				if (!Coordinates.Value.IsNull() && !(Coordinates.Value.Target is CoordinatesNode))
				{
					result.AddValidationError(new ReferenceTypeValidationError(this,
					                                                           ValidateTypes.ReferenceProperties,
					                                                           "Coordinates",
					                                                           -1,
					                                                           "Coordinates property does not contain reference to a Coordinates node."));
				}
				
				if (!Colors.Value.IsNull() && !(Colors.Value.Target is ColorsNode))
				{
					result.AddValidationError(new ReferenceTypeValidationError(this,
					                                                           ValidateTypes.ReferenceProperties,
					                                                           "Colors",
					                                                           -1,
					                                                           "Colors property does not contain reference to a Colors node."));
				}
			}
			
			if ((flag & ValidateTypes.SimpleProperties) != ValidateTypes.None)
			{
				if (!Coordinates.Value.IsNull())
				{
					
					CoordinatesNode CoordinateSource = Coordinates.Value.Target as CoordinatesNode;
					
					// If the reference points to something other than a CoordinatesNode, the range
					// check is skipped here; the reference check reports that case when its flag
					// is set.
					if (CoordinateSource != null)
					{
						int coordCount = CoordinateSource.Points.Count;
						
						for (int i = 0; i < m_coordinateIndexes.Count; ++i)
						{
							// Each index must lie in [0, Points.Count). With three points and
							// indexes 0, 2, 3, -1, the loop adds two errors, one for 3 and one for
							// -1.
							if (m_coordinateIndexes[i] >= coordCount || m_coordinateIndexes[i] < 0)
							{
								result.AddValidationError(new ValidationError(this,
								                                              ValidateTypes.SimpleProperties,
								                                              "CoordinateIndex out of range"
								                                             ));
							}
						}
					}
				}
			}
			return result;
		}
	}
}
