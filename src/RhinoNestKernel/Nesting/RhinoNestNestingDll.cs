using System.Runtime.InteropServices;

namespace RhinoNestKernel.Nesting {
    /// <summary>
    /// Objecte utilitzat per passar les dades del mon Rhino a l'Rn4 i retornar el resultat al mon
    /// Rhino sense que hagi de conèixer els detalls interns de l'Rn4
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NestingObjectsWrapper {
        /// <summary>
        /// With Sequential layout, field order and types define the native memory layout.
        /// Reordering or retyping any field breaks the interop.
        /// </summary>
        public int ident;
        public int quantity;
        public int orientations;
        public double priority;
        public int KpRotate;
        public int vertex;
        /// <summary>
        /// ByValArray always marshals exactly 2000 doubles. An array of any other length fails to
        /// marshal, so punts must be replaced before the struct is passed.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2000)]
        public double[] punts;
        /// <param name="id"> Id del objecte </param>
        /// <param name="objectCopies"> Quantitat d'objectes de l'element </param>
        /// <param name="objectRotation"> Numero de rotacions que pot ferr aquell objecte </param>
        /// <param name="objectPriority"> Prioritat del objecte</param>
        /// <param name="objectCriterion"> Criteri de colocacio</param>
        /// <param name="vertices"> Nombre de vertexos del objecte</param>
        public NestingObjectsWrapper(int id, int objectCopies, int objectRotation,
            int objectPriority, int objectCriterion, int vertices) {
            this.ident = id;
            this.quantity = objectCopies;
            this.orientations = objectRotation;
            // The int argument widens to the double field without loss.
            this.priority = objectPriority;
            this.KpRotate = objectCriterion;
            this.vertex = vertices;
            // This empty array is a placeholder and must become a 2000-element array before
            // marshalling.
            this.punts = new double[0];
        }

        /// <summary>
        /// Only the id is set. Counts and vertices stay zero until assigned.
        /// </summary>
        public NestingObjectsWrapper(int id) {
            this.ident = id;
            this.quantity = 0;
            this.orientations = 0;
            this.priority = 0;
            this.KpRotate = 0;
            this.vertex = 0;
            this.punts = new double[0];
        }
    }

    /// <summary>
    /// Objecte utilitzat per passar les dades del mon Rhino a l'Rn4 i retornar el resultat al mon
    /// Rhino sense que hagi de conèixer els detalls interns de l'Rn4
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NestingSheetWrapper {
        /// <summary>
        /// The layout follows these private fields, not the properties, so the properties can
        /// change freely but the fields cannot.
        /// </summary>
        int ident;
        int quantity;
        double pointMaxX;
        double pointMaxY;
        double pointMinX;
        double pointMinY;

        public int Id {
            get { return ident; }
            set { ident = value; }
        }

        public int Kol {
            get { return quantity; }
            set { quantity = value; }
        }

        public double PointMaxX {
            get { return pointMaxX; }
            set { pointMaxX = value; }
        }

        public double PointMaxY {
            get { return pointMaxY; }
            set { pointMaxY = value; }
        }

        public double PointMinX {
            get { return pointMinX; }
            set { pointMinX = value; }
        }

        public double PointMinY {
            get { return pointMinY; }
            set { pointMinY = value; }
        }
    }
}
