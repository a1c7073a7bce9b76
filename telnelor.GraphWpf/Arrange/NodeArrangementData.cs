/*
 * Plain data for one node in an arrangement: an index, a center point and two integer fields.
 */
using System;
using telnelor.GeometryWpf;

namespace telnelor.GraphWpf.Arrange {
    public class NodeArrangementData {
        public int Index;
        public double CenterX;
        public double CenterY;
        public int GenericCounter;
        public int GenericInt;
    }
}
