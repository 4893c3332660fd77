/*
 * Checks access groups: HasAccess tests a command and its flag letters against the group's powers,
 * CanEdit tests whether one group may change another, and Merge folds one group's powers and
 * options into another. Access checking is switched on first. The Group helper builds every group
 * from an id and command/flag pairs, so each expectation can be read straight from those pairs.
 */
using EmsCommandCenter;
using Xunit;

namespace CommandCenter.Tests
{
    public class AccessGroupTests
    {
        /// <summary>
        /// Adds one power per pair, in the order given; a command given twice is added twice.
        /// </summary>
        static AccessGroup Group(int id, params (string cmd, string flags)[] powers)
        {
            var g = new AccessGroup { AccessGroupID = id };
            foreach (var p in powers) g.Powers.Add(new AccessPower { Command = p.cmd, Flags = p.flags });
            return g;
        }

        [Fact]
        public void AccessRulesForCommandsEditingAndMerging()
        {
            // Switches access checking on before any group is asked; the expectations below assume
            // it is on.
            AccessOperations.SetAccess(true);
            var editor = Group(2, ("PUBLISH", "RW"), ("DISPLAY", "RWD"));

            Assert.True(editor.HasAccess("PUBLISH", "W"));
            Assert.True(editor.HasAccess("PUBLISH", ""));
            // "RD" fails although R is held, because D is not: every requested letter must be
            // among the power's flags.
            Assert.False(editor.HasAccess("PUBLISH", "RD"));
            Assert.False(editor.HasAccess("MANAGE_ACCESS", ""));

            // Editing itself is up to allowSelf; another group only when every power and flag of it is held.
            Assert.False(editor.CanEdit(editor, false));
            Assert.True(editor.CanEdit(editor, true));
            Assert.True(editor.CanEdit(Group(3, ("DISPLAY", "R")), false));
            Assert.False(editor.CanEdit(Group(3, ("PUBLISH", "D")), false));
            Assert.False(editor.CanEdit(Group(3, ("SCHEDULE", "R")), false));
            // A MANAGE_ACCESS power with flag O lets a group edit another group whose powers it
            // does not hold itself.
            Assert.True(Group(1, ("MANAGE_ACCESS", "O")).CanEdit(Group(3, ("SCHEDULE", "R")), false));

            var merged = AccessGroup.Copy(editor);
            // PUBLISH RW merged with WD is expected to become RWD, SCHEDULE R is taken over as a
            // new power, and both option flags end up true.
            merged.Merge(new AccessGroup { FbsAccess = true, ExtendedQueueEnabledBool = true, Powers = { new AccessPower { Command = "PUBLISH", Flags = "WD" }, new AccessPower { Command = "SCHEDULE", Flags = "R" } } });
            Assert.True(merged.FbsAccess && merged.ExtendedQueueEnabledBool);
            Assert.True(merged.HasAccess("PUBLISH", "RWD"));
            Assert.True(merged.HasAccess("SCHEDULE", "R"));
            // The merge was done on the result of Copy, so the editor group keeps only RW.
            Assert.False(editor.HasAccess("PUBLISH", "D"));

            // A power the merge took over keeps its flags apart from the group it came from.
            var reporter = Group(4, ("REPORT", "R"));
            merged.Merge(reporter);
            merged.Merge(Group(5, ("REPORT", "W")));
            // If the merge had shared reporter's power object, the later W merge would have shown
            // up in reporter too.
            Assert.False(reporter.HasAccess("REPORT", "W"));
        }
    }
}
