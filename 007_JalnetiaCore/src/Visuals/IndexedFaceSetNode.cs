/*
 * Describes a mesh by referring to a coordinates node and a colors node and by holding integer
 * index lists into them. Both constructors share ConstructInit, a change to any of these four
 * properties increments the visual age, and Validate adds reference-type and index-range checks to
 * the base validation depending on the requested flags.
 */
using Jalnetia.Math;

namespace Jalnetia.Core.Visuals
{
	[Node(DefaultReferenceTypes = "visual,scene")]
	public class IndexedFaceSetNode : GeometryNode
	{
		/// <summary>
		/// The property names given here are the ones the change switch below matches, so renaming
		/// one requires changing both places.
		/// </summary>
		void ConstructInit() 
		{ 
			m_coordinateIndexes = new SimpleListProperty<int>(this, "CoordinateIndexes");
			m_colorIndexes = new SimpleListProperty<int>(this, "ColorIndexes");
			m_coordinates = new ReferenceProperty(this, "Coordinates");
			m_colors = new ReferenceProperty(this, "Colors");
		}
		public IndexedFaceSetNode() 
			: base() 
		{ 
			ConstructInit();
		}
		public IndexedFaceSetNode(string name)
			: base(name) 
		{ 
			ConstructInit();
		}

        #region ReferenceProperty s

        /// <summary>
        /// The Coordinates Reference helps define the vertex positions of this mesh. 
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
        /// The Color Reference property helps define the vertex color by referencing a node with ColorRBGA values. 
        /// </summary>
        [Property]
        public ReferenceProperty Colors
        {
            get
            {
                return m_colors;
            }
        }

        #endregion

		#region Lists
		/// <summary>
		/// The CoordinatesIndexes point to the coordinates by array index 
		/// </summary>
		[Property]
		public SimpleListProperty<int> CoordinateIndexes
		{
			get
			{
				return m_coordinateIndexes;
			}
		}

        /// <summary>
        /// Colors are indexed in the order Left to Right per Face, Bottom to top and front to back.
        /// </summary>
        [Property]
        public SimpleListProperty<int> ColorIndexes
        {
            get
            {
                return m_colorIndexes;
            }
        }

		#endregion

		#region Notifications
		protected override void OnPropertyChanged(NodePropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			// Any other property name passes through without touching the visual age.
			switch (e.PropertyName)
			{
				case "Coordinates":
				case "Colors":
				case "ColorIndexes":
				case "CoordinateIndexes":
					IncrementVisualAge();
					break;
			}
		}
		#endregion

        /// <summary>
        /// Base results come first; the two flag sections are tested independently, so a caller can
        /// combine both bits in one call.
        /// </summary>
        public override ValidationResult Validate(ValidateTypes flag)
        {
            ValidationResult result = base.Validate(flag);

            if ((flag & ValidateTypes.ReferenceProperties) != 0)
            {
                // An unset reference is allowed and produces no error.
                if (!Coordinates.Value.IsNull())
                {
                    if (!(Coordinates.Value.Target is CoordinatesNode))
                    {
                        result.AddValidationError(new ReferenceTypeValidationError(this,
                            ValidateTypes.ReferenceProperties,
                            "Coordinates",
                            -1,
                            "Coordinates property does not contain reference to a Coordinates node."));
                    }
                }
                if (!Colors.Value.IsNull())
                {
                    if (!(Colors.Value.Target is ColorsNode))
                    {
                        result.AddValidationError(new ReferenceTypeValidationError(this,
                            ValidateTypes.ReferenceProperties,
                            "Colors",
                            -1,
                            "Colors property does not contain reference to a Colors node."));
                    }
                }
            }
            // When the target is not a CoordinatesNode the cast yields null and the range check is
            // skipped, so that case is reported only under ReferenceProperties.
            if ((flag & ValidateTypes.SimpleProperties) != 0)
            {
                if (!Coordinates.Value.IsNull())
                {
                    CoordinatesNode coordNode = Coordinates.Value.Target as CoordinatesNode;
                    if (coordNode != null)
                    {
                        int size = coordNode.Points.Count;
                        // Each bad index adds its own error. With 4 points and indexes {0, 3, 4,
                        // -1}, index 4 fails the upper bound and -1 the lower, giving two errors.
                        for (int i = 0; i < m_coordinateIndexes.Count; i++)
                        {
                            if (m_coordinateIndexes[i] >= size || m_coordinateIndexes[i]<0)
                            {
                                result.AddValidationError(new ValidationError(this,
                                    ValidateTypes.SimpleProperties,
                                    "CoordinateIndex out of range"));
                            }
                        }
                    }
                }
            }

            return result;
        }
		#region Variables

		private ReferenceProperty m_coordinates;
        private ReferenceProperty m_colors;
		private SimpleListProperty<int> m_coordinateIndexes;
        private SimpleListProperty<int> m_colorIndexes;

		#endregion

	}
}
