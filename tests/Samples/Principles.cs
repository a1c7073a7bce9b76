/*
 * First and Second hold fields typed as each other across two namespaces, and both call into Core.
 * First.Use runs Core.Compute, which builds a ComputationalRectangle in Tool.Work and truncates
 * its width to int. Second.Use reads Value from a new Core, which is always 0. Copies repeats
 * arithmetic sequences.
 */
namespace Samples.Cycle.Front
{
    public class First
    {
        public Back.Second Partner;

        public int Use()
        {
            return new Samples.Stable.Core().Compute();
        }
    }

}

namespace Samples.Cycle.Back
{
    public class Second
    {
        public Front.First Partner;

        public int Use()
        {
            return new Samples.Stable.Core().Value;
        }
    }
}

namespace Samples.Stable
{
    public class Core
    {
        public int Value;

        public int Compute()
        {
            return new Samples.Unstable.Tool().Work();
        }
    }
}

namespace Samples.Unstable
{
    public class Tool
    {
        public int Work()
        {
            return (int)new telnelor.GeometryWpf.ComputationalRectangle(0, 0, 2, 1).GetWidth();
        }
    }
}

namespace Samples.Duplicates
{
    public class Copies
    {
        public int Sum(int a, int b)
        {
            // Mix runs the same steps on renamed variables; Sum(1, 2) goes through 5, 1, 14, 10,
            // 98, 36, 36 and returns 30.
            int x = a * 3 + b;
            x = x ^ (a << 2);
            x = x + b * 7 - a;
            x = x % 11 + (x >> 1);
            x = x * x - a * b;
            x = x / 3 + 4;
            x = x | (b & 5);
            x = x - (a ^ b) * 2;
            return x;
        }

        public int Mix(int c, int d)
        {
            int y = c * 3 + d;
            y = y ^ (c << 2);
            y = y + d * 7 - c;
            y = y % 11 + (y >> 1);
            y = y * y - c * d;
            y = y / 3 + 4;
            y = y | (d & 5);
            y = y - (c ^ d) * 2;
            return y;
        }

        public long Twice(long p)
        {
            long q = p;
            // Long division truncates toward zero and throws DivideByZeroException when q is -3;
            // Twice(0) returns 1931.
            q = (q + 1) * (q - 2) / (q + 3);
            // & binds tighter than ^, so only q >> 2 is masked to 255.
            q = (q << 3) ^ (q >> 2) & 255;
            q = q * 31 + p % 7;
            q = q - (q >> 4) + 12;
            q = (q + 1) * (q - 2) / (q + 3);
            q = (q << 3) ^ (q >> 2) & 255;
            q = q * 31 + p % 7;
            q = q - (q >> 4) + 12;
            return q;
        }
    }
}
