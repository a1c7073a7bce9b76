/*
 * Shape implements IShape with an abstract Area; Circle and Square override it, and Circle extends
 * the base description.
 */
using System;

namespace Samples.Shapes
{
    public interface IShape
    {
        double Area();
    }

    public abstract class Shape : IShape
    {
        protected int Id;
        internal int Tag;

        public abstract double Area();

        public virtual string Describe()
        {
            return "shape";
        }
    }

    public class Circle : Shape
    {
        private double _radius;

        public Circle(double radius)
        {
            _radius = radius;
        }

        public override double Area()
        {
            // A radius of 2 gives about 12.566, and a negative radius squares to the same area.
            return Math.PI * _radius * _radius;
        }

        public override string Describe()
        {
            // Yields "shape circle".
            return base.Describe() + " circle";
        }
    }

    public class Square : Shape
    {
        public double Side;

        public override double Area()
        {
            // Side defaults to 0, so an unset Square has area 0.
            return Side * Side;
        }
    }
}
