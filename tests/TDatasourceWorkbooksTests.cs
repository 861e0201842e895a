/*
 * Checks TDatasourceWorkbooks end to end through the base Import, with the Workbooks client
 * reading records from a temporary JSON file. Each test writes its data, points WORKBOOKS_DATA at
 * it and runs a full import, then compares the fields, the rows in their order and the Failed
 * flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace BrivoRa.Tests
{
    public class TDatasourceWorkbooksTests
    {
        /// <summary>
        /// Single quotes are accepted by the Newtonsoft reader. O2 and P3 have an empty
        /// main_location[telephone], and neither appears in the expected rows.
        /// </summary>
        private const string Data = @"{
            'crm/organisations': [
                { 'object_ref': 'O1', 'name': 'Acme', 'main_location[telephone]': '111' },
                { 'object_ref': 'O2', 'name': 'Bare', 'main_location[telephone]': '' },
                { 'object_ref': 'O3', 'name': 'Cole', 'main_location[telephone]': '333' }
            ],
            'crm/people': [
                { 'object_ref': 'P1', 'name': 'Ann Lee', 'person_first_name': 'Ann', 'person_middle_name': 'B', 'person_last_name': 'Lee',
                  'main_location[telephone]': '411', 'home_location[telephone]': '412', 'main_location[mobile]': '413' },
                { 'object_ref': 'P2', 'name': 'Dr Kay', 'person_first_name': null, 'person_middle_name': null, 'person_last_name': '',
                  'main_location[telephone]': '421', 'home_location[telephone]': null, 'main_location[mobile]': '423' },
                { 'object_ref': 'P3', 'name': 'Tom Ray', 'person_first_name': 'Tom', 'person_middle_name': '', 'person_last_name': 'Ray',
                  'main_location[telephone]': '', 'home_location[telephone]': '432', 'main_location[mobile]': null }
            ]
        }";

        private static readonly string[] Acme = { "O1", "Acme", "111" };
        private static readonly string[] Cole = { "O3", "Cole", "333" };
        /// <summary>
        /// Ann's name is joined from her first, middle and last parts.
        /// </summary>
        private static readonly string[] Ann = { "P1", "Ann B Lee", "411", "412", "413" };
        /// <summary>
        /// Kay's name parts are null or empty, so the expected name is the record's name. The null
        /// home telephone is expected as an empty string.
        /// </summary>
        private static readonly string[] Kay = { "P2", "Dr Kay", "421", "", "423" };

        private static List<string[]> Import(TDatasourceWorkbooks aDatasource, string aSettings, string aData, int aRequestSize)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, aData);
            // The WorkbooksApi constructor reads this variable, so it must be set before that
            // client is built. The variable is process-wide.
            Environment.SetEnvironmentVariable("WORKBOOKS_DATA", path);
            return aDatasource.Import(aSettings, true, aRequestSize);
        }

        [Theory]
        [InlineData("{ 'Api_Key': 'k', 'Organisations': false, 'People': false }", "No type was found.")]
        [InlineData("null", "Invalid Workbooks settings.")]
        public void SettingsWithoutATypeAreRefused(string aSettings, string aMessage)
        {
            // Settings that choose no type, or that parse to null, must escape Import as an
            // ArgumentException with exactly these messages.
            ArgumentException e = Assert.Throws<ArgumentException>(() => Import(new TDatasourceWorkbooks(), aSettings, Data, 10));
            Assert.Equal(aMessage, e.Message);
        }

        [Fact]
        public void OrganisationsGiveThreeFieldsAndSkipThoseWithoutPhone()
        {
            TDatasourceWorkbooks datasource = new TDatasourceWorkbooks();
            List<string[]> rows = Import(datasource, "{ 'Organisations': true }", Data, 10);
            Assert.Equal(new[] { "Identifier", "DisplayName", "PhoneNumber" }, datasource.Fields.Select(f => f.Identifier));
            Assert.Equal(new[] { Acme, Cole }, rows);
            Assert.False(datasource.Failed);
        }

        [Fact]
        public void PeopleGiveFiveFieldsAndNamesFromTheirParts()
        {
            TDatasourceWorkbooks datasource = new TDatasourceWorkbooks();
            List<string[]> rows = Import(datasource, "{ 'People': true }", Data, 10);
            Assert.Equal(5, datasource.Fields.Count);
            Assert.Equal(new[] { Ann, Kay }, rows);
        }

        [Fact]
        public void BothTypesInSmallBatchesGiveEachRowOnceInOrder()
        {
            TDatasourceWorkbooks datasource = new TDatasourceWorkbooks();
            // With a request size of 2, the four kept rows span several batches and both
            // endpoints. Organisations are expected first, with no row repeated or lost at a batch
            // boundary.
            List<string[]> rows = Import(datasource, "{ 'Organisations': true, 'People': true }", Data, 2);
            Assert.Equal(new[] { Acme, Cole, Ann, Kay }, rows);
        }

        [Fact]
        public void ARecordLackingAFieldFailsTheImport()
        {
            TDatasourceWorkbooks datasource = new TDatasourceWorkbooks();
            // The record has no 'name' key. Import is expected to return normally, with Failed
            // set, rather than throw.
            Import(datasource, "{ 'Organisations': true }", "{ 'crm/organisations': [ { 'object_ref': 'O1', 'main_location[telephone]': '111' } ] }", 10);
            Assert.True(datasource.Failed);
        }
    }
}
