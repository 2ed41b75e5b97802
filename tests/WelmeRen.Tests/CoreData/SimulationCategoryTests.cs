/*
 * Checks the simulation category property types. Each type's default instance must clone to an
 * equal copy and survive XML round trips, both inside a SimulationProperty and inside a list of
 * the base type, and most types must also reload from their own XML by category name. Further
 * tests check that XML lacking the Connection fields loads as the Connection defaults while
 * unknown names load as null, and that Equals ignores the default name but not the other fields.
 * They also check that new task names skip the names in use and that a clone's tasks are separate
 * from the original's.
 */
using System;
using System.Collections.ObjectModel;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Utilities;
using WelmeRen.Utils;
using Xunit;

namespace WelmeRen.Tests.CoreData
{
    public class SimulationCategoryTests
    {
        /// <summary>
        /// UndefinedCategoryProperty is built with no arguments; every other type goes through a
        /// constructor taking one bool, passed true.
        /// </summary>
        private static CategoryProperty WithDefaults(Type type)
        {
            return type == typeof(UndefinedCategoryProperty)
                ? new UndefinedCategoryProperty()
                : (CategoryProperty)Activator.CreateInstance(type, new object[] { true });
        }

        [Theory]
        [InlineData(typeof(SourceCategoryProperty))]
        [InlineData(typeof(BufferCategoryProperty))]
        [InlineData(typeof(EndProductCategoryProperty))]
        [InlineData(typeof(ProcessorCategoryProperty))]
        [InlineData(typeof(ConnectionCategoryProperty))]
        [InlineData(typeof(OperatorCategoryProperty))]
        [InlineData(typeof(UndefinedCategoryProperty))]
        public void EveryCategoryClonesAndRoundTripsThroughXml(Type type)
        {
            var category = WithDefaults(type);
            Assert.True(category.Clone().Equals(category));

            // Buffer's Volume is compared but not written, so the XML itself is compared.
            var xml = new SimulationProperty { CurrentCategory = category }.SaveToString();
            var loaded = SerializableUtil.DeserializeFromString<SimulationProperty>(xml);
            // The loaded CurrentCategory must be the derived type, not just the base
            // CategoryProperty.
            Assert.IsType(type, loaded.CurrentCategory);
            Assert.Equal(xml, loaded.SaveToString());

            // Publish data holds categories in a list of the base type.
            var list = new Collection<CategoryProperty> { category };
            var listXml = SerializableUtil.SerializeToString(list);
            // Element 0 of the list read back as Collection<CategoryProperty> must also be the
            // derived type.
            Assert.IsType(type, SerializableUtil.DeserializeFromString<Collection<CategoryProperty>>(listXml)[0]);

            // Loading by category name is checked only for the six types other than Undefined.
            if (type != typeof(UndefinedCategoryProperty))
            {
                // The category's enum value, as a string, is the name LoadFromString goes by, and
                // the XML is the category's own output, not wrapped in a SimulationProperty.
                var own = SimulationProperty.LoadFromString(category.Category.ToString(), category.SaveToString());
                Assert.Equal(category.SaveToString(), own.SaveToString());
            }
        }

        [Fact]
        public void OldXmlFallsBackToDefaultsAndUnknownNamesGiveNothing()
        {
            // The XML has none of the Connection fields, so the loaded object keeps its defaults:
            // a transport time of 10 seconds and a cost rate of 200 dollars per second.
            var loaded = (ConnectionCategoryProperty)SimulationProperty.LoadFromString("Connection", "<Old><Format/></Old>");
            Assert.Equal(new Time(10, TimeUnit.Second), loaded.TransportationTime);
            Assert.Equal(new CostRate(200, CostRateUnit.DollarPerSecond), loaded.CostRate);
            // "Group" and a made-up name both give null rather than an exception.
            Assert.Null(SimulationProperty.LoadFromString("Group", "<x/>"));
            Assert.Null(SimulationProperty.LoadFromString("NoSuchCategory", "<x/>"));
        }

        [Fact]
        public void EqualsComparesTheListedPropertiesOnly()
        {
            // IsBidirectional is set before cloning, so the clone starts out equal with it set
            // too.
            var connection = new ConnectionCategoryProperty(true) { IsBidirectional = true };
            var clone = (ConnectionCategoryProperty)connection.Clone();
            Assert.True(clone.Equals(connection));

            // DefaultName is not among the compared properties, so renaming keeps the two equal.
            clone.DefaultName = "Renamed";
            Assert.True(clone.Equals(connection));

            // TransportationSpeed is compared, so 2 m/s on the clone alone makes them differ.
            clone.TransportationSpeed = new Speed(2, SpeedUnit.MeterPerSecond);
            Assert.False(clone.Equals(connection));
            Assert.False(connection.Equals(new BufferCategoryProperty(true)));
        }

        [Fact]
        public void NewTaskNamesSkipNamesInUse()
        {
            var tasks = new ObservableCollection<ProcessorCategoryTaskProperty>();
            // With no name given, AddNewTask generates one that contains the digit 1. If a second
            // task carries the same name with 2 in its place, the next generated name has 3, so
            // the generator counts past names already taken.
            var first = ProcessorCategoryProperty.AddNewTask(tasks);
            ProcessorCategoryProperty.AddNewTask(tasks, first.TaskName.Replace("1", "2"));
            Assert.Equal(first.TaskName.Replace("1", "3"), ProcessorCategoryProperty.GenerateNewTaskName(tasks));

            var processor = new ProcessorCategoryProperty(true);
            var other = (ProcessorCategoryProperty)processor.Clone();
            // Adding a task only to the clone's DefaultTasks makes it unequal, so the task list is
            // compared and the clone holds a list of its own.
            ProcessorCategoryProperty.AddNewTask(other.DefaultTasks);
            Assert.False(other.Equals(processor));

            var clone = (ProcessorCategoryProperty)processor.Clone();
            // The edits go to the clone's current task only. The original keeps the first
            // generated name and its processing time, so Clone copies the task and its
            // ProcessingTime value.
            clone.CurrentTask.TaskName = "Edited";
            clone.CurrentTask.ProcessingTime.Value = 99;
            Assert.Equal(first.TaskName, processor.CurrentTask.TaskName);
            Assert.Equal(first.ProcessingTime, processor.CurrentTask.ProcessingTime);
        }
    }
}
