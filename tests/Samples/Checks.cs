/*
 * Sample types whose methods reach through object chains, override virtual members, change or
 * leave alone different kinds of state, and carry many fields. Driver walks from Garage to Car to
 * Engine through fields or getters and returns Engine values. Base's virtual members are
 * overridden by subclasses that change the result, skip resetting State, or throw after storing
 * it. Counter and Acc mix methods that only compute with methods that write instance fields,
 * static members, lists, arrays or other objects.
 */
using System;
using System.Collections.Generic;

namespace Samples.Demeter
{
    public class Garage
    {
        public Car Car;
        public void Open() { }
        public void Close() { }
        public Car GetCar() { return Car; }
    }

    public class Car
    {
        public Engine Engine;
        public void Start() { }
        public void Stop() { }
        public Engine GetEngine() { return Engine; }
    }

    public class Engine
    {
        public int Power;
        public int Run() { return Power; }
        public int Idle() { return 0; }
        public int Rpm() { return Power; }
    }

    public class Settings
    {
        public Options Options;
        public int Level;
    }

    public class Options
    {
        public string Name;
        public int Size;
    }

    public class Driver
    {
        private Garage _garage;

        public int Drive(Garage garage)
        {
            // Throws NullReferenceException if Car or its Engine is null; otherwise returns
            // Engine.Power through Run.
            return garage.Car.Engine.Run();
        }

        public int Read(Settings settings)
        {
            // Counts the characters of the option name, so a null Options or Name throws.
            return settings.Options.Name.Length;
        }

        public int Chain(Garage g)
        {
            return g.GetCar().GetEngine().Rpm();
        }

        public int Own()
        {
            return _garage.GetCar().GetEngine().Rpm();
        }

        public int Later(Garage g, int a, int b)
        {
            int sum = a + b;
            // Engine is fetched after sum, so Later(g, 1, 2) with Power 5 returns 8.
            Engine engine = g.GetCar().GetEngine();
            return sum + engine.Power;
        }
    }
}

namespace Samples.Liskov
{
    public class Base
    {
        protected int State;
        public virtual int Value() { return 1; }
        public virtual void Act(int v) { State = v; }
        public virtual void Reset() { State = 0; }
    }

    public class Forgetful : Base
    {
        public override int Value() { return 2; }
        /// <summary>
        /// The body is empty, so State keeps whatever Act last stored instead of going back to 0.
        /// </summary>
        public override void Reset() { }
    }

    public class Thrower : Base
    {
        public override void Act(int v)
        {
            // State is stored before the throw, so callers see it changed even though Act fails.
            base.Act(v);
            throw new InvalidOperationException();
        }
    }

    public class CleanAct : Base
    {
        public override void Act(int v) { base.Act(v); }
    }

    public interface IArea
    {
        int Area();
    }

    public class Plot : IArea
    {
        public virtual int Area() { return 1; }
    }

    public class Polite : Base
    {
        public override int Value() { return base.Value(); }
    }

    public class Ignoring : Base
    {
        /// <summary>
        /// Both branches yield State, so the result is State whatever base.Value returns.
        /// </summary>
        public override int Value() => base.Value() > 0 ? State : State;
    }
}

namespace Samples.Purity
{
    public class Counter
    {
        private int _count;
        private int _n;
        private List<int> _items = new List<int>();
        private static List<string> s_log = new List<string>();
        public static int Shared;

        public int Add(int a, int b) { return a + b; }
        public void Increment() { _count++; }
        public void Publish() { Shared = 1; }
        /// <summary>
        /// Writes into the caller's array: a null array throws NullReferenceException and an empty
        /// one throws IndexOutOfRangeException.
        /// </summary>
        public void Fill(int[] values) { values[0] = 1; }
        public void Twice() { Increment(); Increment(); }
        public void Announce() { Publish(); }
        public void Reset() { _n = 0; }
        public void Sum(int a, int b) { _n = a + b; }
        public void Push(int x) { _items.Add(x); }
        /// <summary>
        /// Removes only the first matching element and returns false when x is absent.
        /// </summary>
        public bool Drop(int x) { return _items.Remove(x); }
        public int Prune(Predicate<int> match) { return _items.RemoveAll(match); }
        /// <summary>
        /// Entries go to a static list shared by all callers.
        /// </summary>
        public static void Log(string x) { s_log.Add(x); }
    }

    public class Acc
    {
        private string _name;
        public void SetName(string name) { _name = name; }
        public static void Rename(Acc a) { a.SetName("x"); }
        /// <summary>
        /// When other is this object, the second call wins and _name ends as "b".
        /// </summary>
        public void Both(Acc other) { SetName("a"); other.SetName("b"); }
    }
}

namespace Samples.Smells
{
    public class Crowded
    {
        public int F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15, F16, F17, F18, F19, F20, F21;

        public int Many(int a, int b, int c, int d)
        {
            return a + b + c + d;
        }
    }
}
