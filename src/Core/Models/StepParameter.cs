/*
 * Holds one named, typed step parameter with its string value and a key-to-string lookup table;
 * the copy constructor and Clone give each copy its own table.
 */
using System;
using GALMEZA.CommonModels;
using System.Collections.Generic;
using GALMEZA.Extensions;

namespace GALMEZA.TestExecutive.Core.Models
{
    public class StepParameter : ICloneable
    {
        public string Value { get; }
        public string Name { get; }
        public DataType DataType { get; }
        public Dictionary<string, string> DataSourceDic { get; }
        public StepParameter(string name, string value, DataType dataType, Dictionary<string, string> dataSourceDic)
        {
            Name = name;
            Value = value;
            DataType = dataType;
            // A null table becomes an empty one, so a lookup by key throws KeyNotFoundException
            // instead of failing on null.
            DataSourceDic = dataSourceDic??new Dictionary<string, string>();
        }

        public StepParameter(StepParameter basedOn)
        {
            Name = basedOn.Name;
            DataType = basedOn.DataType;
            Value = basedOn.Value;
            // Copying into a new dictionary means adding or removing keys on the copy leaves the
            // source untouched.
            DataSourceDic = new Dictionary<string, string>(basedOn.DataSourceDic ?? new Dictionary<string, string>());
        }
        public string this[string Key] { get => DataSourceDic[Key]; }

        public string GetValue(string key) 
            => DataSourceDic[key];

        public T GetValue<T>(string key) 
            => DataSourceDic[key].Parse<T>();

        public override string ToString() => Value;

        public object Clone() => new StepParameter(this);
    }
}
