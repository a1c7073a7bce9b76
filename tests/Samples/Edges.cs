/*
 * Minimal types: classes with protected, internal or no members, an interface and an unrelated
 * class that both declare F, a generic list wrapper, and a MemoryStream subclass.
 */
using System.Collections.Generic;

namespace Samples.Edges
{
    public class A
    {
        protected void Guard() { }
        internal void Share() { }
    }

    public class B { }

    public interface I
    {
        int F();
    }

    public class K
    {
        public int F() { return 1; }
    }

    public class Maker
    {
        public void M()
        {
            new A();
            new B();
        }

        public int Both(I i, K k)
        {
            // i.F() dispatches through I, while k.F() binds directly to K, which does not
            // implement I.
            return i.F() + k.F();
        }

        public void Orphan() { }
    }

    public class Bag<T>
    {
        private List<T> _items;

        public void Put(T x)
        {
            _items.Add(x);
        }
    }

    public class Buffer : System.IO.MemoryStream { }
}
