/*
 * Mutable integer point whose getY returns the stored y negated, so the triangulation reads one y
 * axis while code that negates getY again gets back the stored value used for images and drawing.
 */
namespace CYNOVIK.Lib.Mathematics {
    public class DelaunayVertex {

        private int x, y;

        public DelaunayVertex(int xVal, int yVal) {
            x = xVal;
            y = yVal;
        }

        public DelaunayVertex(DelaunayVertex v) {
            x = v.x;
            y = v.y;
        }

        public void setX(int xVal) {
            x = xVal;
        }

        public void  setY(int yVal) {
            y = yVal;    
        }

        public void  setPosition(int xVal, int yVal) {
            x = xVal;
            y = yVal;
        }

        public int getX() {
            return x;
        }

        /// <summary>
        /// Stored y is negated on every read, while setY, setPosition and the constructors take the
        /// stored value.
        /// </summary>
        public int getY() {
            return -y;    
        }
        
        public string toString() {
            return ("(" + getX() + ", " + getY() + ")");
        }
    }
}
