/*
 * Two serializable event-argument classes carry window state: one holds a fullsize flag and the
 * other holds a width and height. Each has a value constructor and a copy constructor. Their
 * properties have public setters, so an instance can change after it is created.
 */
using System;

namespace Jalnetia.Core
{
	/// <summary>
	/// Posted when a fullsize has taken place within the scene.
	/// </summary>
    [Serializable()]
	public class WindowFullsizeChangedEventArgs :  EventArgs
	{
        public WindowFullsizeChangedEventArgs(bool fullsize)
        {
            myFullsize = fullsize;
        }

        /// <summary>
        /// Copies the flag from another instance and throws ArgumentNullException when that
        /// instance is null.
        /// </summary>
        public WindowFullsizeChangedEventArgs(WindowFullsizeChangedEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");
            myFullsize = e.myFullsize;
        }


        private bool myFullsize;

        public bool Fullsize
        {
            get { return myFullsize; }
            set { myFullsize = value; }
        }


	}
	
	/// <summary>
	/// Posted when a resize has taken place within the scene.
	/// </summary>
    [Serializable()]
	public class WindowSizeChangedEventArgs :  EventArgs
	{
        /// <summary>
        /// The values are stored exactly as given, with no range check, so zero or negative sizes
        /// pass through unchanged.
        /// </summary>
        public WindowSizeChangedEventArgs(int aWidth, int aHeight)
        {
            myWidth = aWidth;
            myHeight = aHeight;
        }

        /// <summary>
        /// Copies both dimensions from the other instance's fields. A null argument throws before
        /// any field is read.
        /// </summary>
        public WindowSizeChangedEventArgs(WindowSizeChangedEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            myWidth = e.myWidth;
            myHeight = e.myHeight;
        }


        private int myHeight;

        public int Width
        {
            get { return myWidth; }
            set { myWidth = value; }
        }

        private int myWidth;

        public int Height
        {
            get { return myHeight; }
            set { myHeight = value; }
        }


	}
}
