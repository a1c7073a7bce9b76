using System;

namespace Samples.Demeter
{
    public class Garage
    {
        public Car Car;
        public void Open() { }
        public void Close() { }
    }

    public class Car
    {
        public Engine Engine;
        public void Start() { }
        public void Stop() { }
    }

    public class Engine
    {
        public int Power;
        public int Run() { return Power; }
        public int Idle() { return 0; }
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
        public int Drive(Garage garage)
        {
            return garage.Car.Engine.Run();
        }

        public int Read(Settings settings)
        {
            return settings.Options.Name.Length;
        }
    }
}

namespace Samples.Liskov
{
    public class Base
    {
        protected int State;
        public virtual int Value() { return 1; }
        public virtual void Act() { State = 1; }
    }

    public class Forgetful : Base
    {
        public override int Value() { return 2; }
    }

    public class Thrower : Base
    {
        public override void Act()
        {
            base.Act();
            throw new InvalidOperationException();
        }
    }

    public class Polite : Base
    {
        public override int Value() { return base.Value(); }
    }
}

namespace Samples.Purity
{
    public class Counter
    {
        private int _count;
        public static int Shared;

        public int Add(int a, int b) { return a + b; }
        public void Increment() { _count++; }
        public void Publish() { Shared = 1; }
        public void Fill(int[] values) { values[0] = 1; }
        public void Twice() { Increment(); Increment(); }
        public void Announce() { Publish(); }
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
