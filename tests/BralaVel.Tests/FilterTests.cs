/*
 * Checks the department and project filter screens that follow sign-in, judging the roll call by
 * the clock entries stored on the device. Unticking a department or a project leaves its people's
 * entries out. A search narrows the list, and the menu's select-all and deselect-all change every
 * tick. When only one department exists, its screen is skipped.
 */
using Xunit;

namespace BralaVel.Tests
{
    public class FilterTests
    {
        /// <summary>
        /// Employee ids from the sample data, used to count each one's clock entries on the device.
        /// </summary>
        const string Dylan = "5a3e0000-0000-4000-8000-000000000067", Aroha = "5a3e0000-0000-4000-8000-000000000064";

        /// <summary>
        /// Counts the employee's rows in the device's ClockEntry table; zero means the roll call
        /// left them out.
        /// </summary>
        static int Entries(Phone phone, string employee) => phone.Scalar<int>("SELECT COUNT(*) FROM ClockEntry WHERE _EmployeeGUID = ?", employee);

        [Fact]
        public void UntickingADepartmentLeavesItsPeopleOutOfTheRollCall()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                // Unticks the department in row 0 and confirms; the output lists Office, ends on
                // the project screen, and Dylan's entries are gone while Aroha's are kept.
                var output = phone.Run(Phone.SignIn + ";tap lvDepartments 0 checkbox;tap btnOkay;wait 1");
                Assert.Contains("TextView tblJobName \"Office\"", output);
                Assert.Contains("[ListProjectsToFilterBy]", Phone.Last(output));
                Assert.Equal(0, Entries(phone, Dylan));
                Assert.NotEqual(0, Entries(phone, Aroha));
            }
        }

        [Fact]
        public void UntickingAProjectLeavesItsPeopleOutOfTheRollCall()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                // Confirms all departments, then unticks the project in row 1 and confirms; the
                // roll-call count drops to 4, one fewer than the 5 seen with nothing unticked.
                var output = phone.Run(Phone.SignIn + ";tap btnOkay;wait 1;tap lvJobs 1 checkBoxProject;tap btnOkay;wait 1");
                Assert.Contains("TextView jobnameProjectLvi \"Unassigned\"", output);
                Assert.Contains("TextView jobnameProjectLvi \"Dock Maintenance\"", output);
                Assert.Equal(0, Entries(phone, Aroha)); // Aroha is the only one on Dock Maintenance
                Assert.Contains("TextView textScannerInOutLabel1 \"4\"", Phone.Last(output));
            }
        }

        [Fact]
        public void ASearchShowsOnlyTheMatchingRowsAndTheMenuTicksAll()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                // Searching "ware" narrows the rows, deselect all in the menu clears every tick,
                // back closes the menu, and select all after the search is cleared leaves no
                // unticked box.
                var output = phone.Run(Phone.SignIn + ";type txtSearch ware;menu;tap btnDeselectAll;back;type txtSearch;tap btnSelectAll");
                var searched = Phone.After(output, "type txtSearch ware");
                Assert.Contains("\"Warehouse\"", searched);
                Assert.DoesNotContain("\"Office\"", searched);
                var menu = Phone.After(output, "tap btnDeselectAll");
                Assert.Contains("CheckBox checkbox [ ]", menu);
                Assert.Contains("Button btnSelectAll", menu);
                Assert.DoesNotContain("btnSelectAll", Phone.After(output, "back"));
                Assert.DoesNotContain("[ ]", Phone.Last(output));
            }
        }

        [Fact]
        public void WithASingleDepartmentTheScreenPassesStraightOn()
        {
            // Moving every Office and Workshop employee to Warehouse leaves a single department,
            // so sign-in goes straight on to the project screen.
            using (var server = new TestServer(data => data.Replace("<Department>Office</Department>", "<Department>Warehouse</Department>").Replace("<Department>Workshop</Department>", "<Department>Warehouse</Department>")))
            using (var phone = new Phone(server))
                Assert.Contains("[ListProjectsToFilterBy]", Phone.Last(phone.Run(Phone.SignIn)));
        }
    }
}
