// Stands in for Data Bind for Unity (1.0.x API): property types this project keeps with its copy of
// the library (in no published release).
namespace Slash.Unity.DataBind.Core.Data
{
    using System;

    public class BoolProperty : Property<bool>
    {
        public BoolProperty()
        {
        }

        public BoolProperty(bool value) : base(value)
        {
        }
    }

    public class IntProperty : Property<int>
    {
        public IntProperty()
        {
        }

        public IntProperty(int value) : base(value)
        {
        }
    }

    public class FloatProperty : Property<float>
    {
        public FloatProperty()
        {
        }

        public FloatProperty(float value) : base(value)
        {
        }
    }

    public class DoubleProperty : Property<double>
    {
        public DoubleProperty()
        {
        }

        public DoubleProperty(double value) : base(value)
        {
        }
    }

    /// <summary>
    ///   Marks a context property that is bound through its Property field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DataBindPropertyAttribute : Attribute
    {
    }
}
