/*
 * Tests the view model's property setters, the alphanumeric validator and how Result and
 * ResultString values combine. Record subscribes a list to PropertyChanged before any setter runs,
 * so each test can compare the exact order of the raised property names. One test checks that
 * SetPropertyFlag raises Speed and then ChangeObserved only on a real change. Another checks that
 * a rejected validated value keeps the old one but still raises a notification.
 */
using System;
using System.Collections.Generic;
using Talrenix.WPF;
using Talrenix.WPF.Framework;
using Talrenix.WPF.MVVM;
using Xunit;

namespace Talrenix.Tests
{
    public class WpfTests
    {
        /// <summary>
        /// A view model shaped like the programs' ones: an edited value, and a serial number
        /// checked by Validation.IsAlphaNumeric.
        /// </summary>
        private class EditorViewModel : ViewModel
        {
            private int _speed;
            public int Speed { get => _speed; set => SetPropertyFlag(ref _speed, value); }

            private string _serial = string.Empty;
            public string Serial { get => _serial; set => SetProperty(ref _serial, value, Validation.IsAlphaNumeric); }
        }

        /// <summary>
        /// The handler adds each raised name in order, so later asserts match whole sequences, not
        /// just membership.
        /// </summary>
        private static List<string> Record(ViewModel vm)
        {
            var names = new List<string>();
            vm.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            return names;
        }

        [Fact]
        public void SetPropertyFlagMarksChangeObservedOnlyWhenTheValueChanges()
        {
            var vm = new EditorViewModel();
            var names = Record(vm);

            // Assigning the default 0 is no change, so no event is raised and the flag stays
            // clear.
            vm.Speed = 0;
            Assert.False(vm.ChangeObserved);
            Assert.Empty(names);

            vm.Speed = 5;
            Assert.True(vm.ChangeObserved);
            Assert.Equal(new[] { "Speed", "ChangeObserved" }, names);

            // Clearing the flag by hand and then repeating the same value shows that an unchanged
            // value does not set it again.
            vm.ChangeObserved = false;
            vm.Speed = 5;
            Assert.False(vm.ChangeObserved);
        }

        [Fact]
        public void ValidatedSetPropertyKeepsTheOldValueWhenRejected()
        {
            var vm = new EditorViewModel();
            var names = Record(vm);

            vm.Serial = "AB12";
            // The hyphen fails IsAlphaNumeric, so the value stays "AB12", yet Serial is raised a
            // second time; plain SetProperty never touches ChangeObserved.
            vm.Serial = "AB-12";

            Assert.Equal("AB12", vm.Serial);
            Assert.Equal(new[] { "Serial", "Serial" }, names);
            Assert.False(vm.ChangeObserved);
        }

        [Fact]
        public void IsAlphaNumericAcceptsLettersDigitsAndEmptyText()
        {
            Assert.True((bool)Validation.IsAlphaNumeric("Ab09"));
            Assert.True((bool)Validation.IsAlphaNumeric(""));
            Result r = Validation.IsAlphaNumeric("A 1");
            Assert.True(r.IsError);
            Assert.False((bool)r);
        }

        [Fact]
        public void ResultsCombineErrorsFirstAndJoinTexts()
        {
            // The implicit conversions make true a success, false a failure without text, and a
            // string an error carrying that text.
            Result ok = true, no = false, a = "a", b = "b";
            Assert.False((bool)(ok + no));
            Assert.Equal("b", (ok + b).Error);
            // A success plus an error gives that error, and two errors join their texts with
            // Environment.NewLine in operand order.
            Assert.Equal("a" + Environment.NewLine + "b", (a + b).Error);

            // Plain strings convert to values; the second constructor argument true marks "e" as
            // an error, which wins over x when they are added.
            ResultString x = "x", y = "y", e = new ResultString("e", true);
            Assert.Equal("x" + Environment.NewLine + "y", (string)(x + y));
            Assert.True((x + e).IsError);
            Assert.Equal("e", (x + e).Error);
        }
    }
}
