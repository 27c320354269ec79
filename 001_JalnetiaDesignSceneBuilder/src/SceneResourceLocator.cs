/*
 * Wraps a single locator string so it can be passed through COM as an object, with implicit
 * conversions to and from string. Locator, GetLocator, SetLocator and both conversions all read or
 * write the same field, which starts as null.
 */
using System.Runtime.InteropServices;

namespace Jalnetia.Design.SceneBuilder
{
    [Guid("94994A33-395C-3261-8F57-A39C69190492")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SceneResourceLocator
    {
        private string m_locator;


        public SceneResourceLocator()
        {
            
        }

        public SceneResourceLocator(SceneResourceLocator rl)
        {
            m_locator = rl.m_locator;
        }

        public SceneResourceLocator(string rl)
        {
            m_locator = rl;
        }


        public static implicit operator SceneResourceLocator(string r)
        {
            return (new SceneResourceLocator(r));
        }

        /// <summary>
        /// Dereferences r, so converting a null locator to string throws NullReferenceException.
        /// </summary>
        public static implicit operator string(SceneResourceLocator r)
        {
            return (r.m_locator);
        }


        public void SetLocator(string s)
        {
            m_locator = s;
        }

        public string GetLocator()
        {
            return m_locator;
        }



        #region Public Properties

        public string Locator { get { return m_locator; } set { m_locator = value; } }


        #endregion


    }

}
