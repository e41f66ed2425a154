namespace Library
{
    /// <summary>
    /// Represents a Pair with two integer fields.
    /// </summary>
    public class Pair
    {
        private int xVal;
        private int yVal;

        public  Pair()
        {

        }

        /// <summary>
        /// Sets the x and y values of the pair.
        /// </summary>
        /// <param name="x1"></param>
        /// <param name="y1"></param>
        public void setXYVal(int x1 , int y1)
        {
            xVal = x1;
            yVal = y1;
        }

        /// <summary>
        /// Fetch the xval and yval in an int[] array.
        /// </summary>
        /// <returns> index 0 is xval &amp; 1 is yval</returns>
        public int[] getPair()
        {
            // A new array on every call, so writing into it leaves the pair unchanged.
            return new int[] {xVal , yVal};
        }

        /// <summary>
        /// get xval
        /// </summary>
        /// <returns>xval</returns>
        public int getXVal()
        {
            return xVal;
        }

        /// <summary>
        /// get yval
        /// </summary>
        /// <returns>yval</returns>
		public int getYVal()
        {
            return yVal;
        }

        /// <summary>
        /// compare the x values of two pair objects to find if the the callee pair is on the left of argument pair.
        /// </summary>
        /// <param name="pair">refrenced pair</param>
        /// <returns>true if the pair is on the left, false otherwise.</returns> 
        public bool isOnLeft(Pair pair)
        {
            // Strictly smaller x only: equal x gives false, and y is never looked at.
            if(xVal < pair.getXVal())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Provides the offset between two pairs at any cordinal direction.
        /// </summary>
        /// <param name="pair2">The pair which is referenced.</param>
        /// <returns>Caridnal direction as defined in libarary constants. </returns>
        public int comparePair(Pair pair2)
        {
            //short comparision
            int ret = 0;
            // Equal x is tested first, so an identical pair counts as a column match and yields
            // DIRECTION_NORTH. Pairs sharing neither x nor y return 0.
            if (xVal == pair2.getXVal())
            {
                // Negative north when this pair's y is smaller than the other's; equal or larger y
                // gives positive north.
                if (yVal < pair2.getYVal())
                    ret = -1 * LibraryConstants.DIRECTION_NORTH;
                else
                    ret = LibraryConstants.DIRECTION_NORTH;
            }

            else if (yVal == pair2.getYVal())
            {
                if (xVal > pair2.getXVal())
                    ret = LibraryConstants.DIRECTION_WEST;
                else
                    ret = -1 * LibraryConstants.DIRECTION_WEST;
            }

            return ret;
        }

        /// <summary>
        /// returns the string representation of the pair class.
        /// </summary>
        /// <returns></returns>
        public string toString()
        {
            // For x 3 and y 7 this gives "3_7".
            return string.Format("{0}_{1}", xVal, yVal);
        }
    }
}
