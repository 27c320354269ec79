/*
 * Holds a rotation axis (default X), an enabled flag and a speed, each setter raising a property
 * change. LapTime is 360 divided by Speed, so a speed of 90 gives a lap time of 4, and setting
 * LapTime 4 sets Speed 90.
 */
using System;
namespace Jalnetia.Core
{
	[Node()]
	public class RotationNode : Node
	{
		private Jalnetia.Math.Vector3 m_axis = new Jalnetia.Math.Vector3(1, 0, 0);
		private bool m_enabled = false;

        private double m_speed = 0;

		[Property()]
		public bool Enabled {
			get { return m_enabled; }
			set { m_enabled = value; OnPropertyChanged("Enabled"); }
		}
		[Property()]
		public Jalnetia.Math.Vector3 Axis {
			get { return m_axis; }
			set { m_axis = value; OnPropertyChanged("Axis"); }
		}

        [Property()]
        public double Speed
        {
            get { return m_speed; }
            set { m_speed = value; OnPropertyChanged("Speed"); }
        }


        public double LapTime
        {
            get { return 360.0/m_speed; }
            set { Speed = 360.0/value; }
        }

		public RotationNode() : base() { }
	}
}
