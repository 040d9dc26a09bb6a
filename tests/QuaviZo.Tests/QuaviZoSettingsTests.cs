/*
 * Round-trips settings objects through their packed Param strings or their XML files and checks
 * what they compute from them. Statistics conditions turn a type and a reference date into a start
 * and end date and count logs per day. Password encryption gives the same text each time and can
 * be undone, while the licence-key forms are refused. Saving invoice groups into a missing folder
 * throws.
 */
using System;
using QuaviZo.sources;
using Xunit;

namespace QuaviZo.Tests
{
    public class QuaviZoSettingsTests
    {
        [Fact]
        public void StatsConditionsRoundTripAndGiveThePeriod()
        {
            conditionStats c = new conditionStats { type = 2, type1 = 2, type2 = 6, maDate = new DateTime(2024, 3, 13) };
            // faitArgument packs the fields into Param and metArgument unpacks them. A new object
            // given only Param gets type, type1, type2 and maDate back.
            c.faitArgument();
            conditionStats back = new conditionStats { Param = c.Param };
            back.metArgument();
            // With type 2 and type1 2 the period is the week holding maDate, from its Sunday to
            // the next Sunday. The date passed in does not move it.
            back.putConditions(new DateTime(2024, 5, 1));
            // the week starting on Sunday that holds Wednesday 2024-03-13
            Assert.Equal(new DateTime(2024, 3, 10), back.startDate);
            Assert.Equal(new DateTime(2024, 3, 17), back.endDate);

            back.type = 3; back.type1 = 0;
            // Type 3 with type1 0 gives the month of the date passed in, from its first day to the
            // first day of the next month.
            back.putConditions(new DateTime(2024, 2, 20));
            Assert.Equal(new DateTime(2024, 2, 1), back.startDate);
            Assert.Equal(new DateTime(2024, 3, 1), back.endDate);

            statsEnreg e = new statsEnreg { startDate = back.startDate };
            // AddLog groups logs by id in sdiffs. total is indexed by days since startDate, so the
            // two logs on the third day land in total[2] and the one on the first day in total[0].
            e.AddLog(7, new DateTime(2024, 2, 3, 10, 0, 0));
            e.AddLog(7, new DateTime(2024, 2, 3, 11, 0, 0));
            e.AddLog(8, new DateTime(2024, 2, 1, 9, 0, 0));
            Assert.Equal(2, e.sdiffs[7].listDt.Count);
            Assert.Equal(2, e.sdiffs[7].total[2]);
            Assert.Equal(1, e.sdiffs[8].total[0]);

            // a month's other choice (type1 1) is maDate's month, as App.getStatsText reports it
            back.type1 = 1;
            back.putConditions(new DateTime(2024, 2, 20));
            Assert.Equal((new DateTime(2024, 3, 1), new DateTime(2024, 4, 1)), (back.startDate, back.endDate));
        }

        [Fact]
        public void CommandParametersRoundTripThroughFiles()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "qz-gp-" + System.IO.Path.GetRandomFileName());
            GeneralParams gp = new GeneralParams { com = 12, var2 = 5, command3 = "c¤3" };
            // dir is never created beforehand, so write makes the missing folder itself.
            gp.write(System.IO.Path.Combine(dir, "publish.xml"));
            GeneralParams back = new GeneralParams().load(System.IO.Path.Combine(dir, "publish.xml"));
            Assert.Equal(12, back.com);
            Assert.Equal("c¤3", back.command3);
            // A com value that is not a number makes loadFromString give null.
            Assert.Null(new GeneralParams().loadFromString("<GeneralParams><com>x</com></GeneralParams>"));

            TELREVEXAwesomiumParams tp = new TELREVEXAwesomiumParams { var1 = TVTAwesomiumParams.NAVIGATORDESIGNPLAYERSURVEY, survey = new Survey { designID = 9 } };
            tp.survey.issues.Add(new TVIssue { name = "q1", snumber = 3 });
            // Only var1 and survey are copied into a plain TVTAwesomiumParams. The survey and its
            // issues survive saveMyXMLToString and loadFromString.
            TVTAwesomiumParams tb = new TVTAwesomiumParams().loadFromString(new TVTAwesomiumParams { var1 = tp.var1, survey = tp.survey }.saveMyXMLToString());
            Assert.Equal(9, tb.survey.designID);
            Assert.Equal("q1", tb.survey.issues[0].name);
        }

        [Fact]
        public void PasswordsEncryptTheSameWayAndLicenceKeysAreRefused()
        {
            string e = everyWhereDatabase.CryptorEngine.TVTEncrypt("secret");
            Assert.Equal(e, everyWhereDatabase.CryptorEngine.TVTEncrypt("secret"));
            Assert.NotEqual("secret", e);
            Assert.Equal("secret", everyWhereDatabase.CryptorEngine.TVTDecrypt(e));
            // Text that cannot be decrypted gives an empty string rather than an exception.
            Assert.Equal("", everyWhereDatabase.CryptorEngine.TVTDecrypt("garbage"));
            // With true, both Encrypt and Decrypt throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => everyWhereDatabase.CryptorEngine.Encrypt("name,1,2,3,a,b,c,0", true));
            Assert.Throws<InvalidOperationException>(() => everyWhereDatabase.CryptorEngine.Decrypt("AAAA", true));
        }

        [Fact]
        public void InvoiceGroupsThatCannotBeSavedTellTheCaller()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "qz-cyb-" + System.IO.Path.GetRandomFileName());
            cybenexClass c = new cybenexClass();
            c.addGroup(new cybenexGroup { code = "A1", prix = 10, subg = { new cybenexSubGroup { facture = "F1", quantite = 2 } } });
            System.IO.Directory.CreateDirectory(dir);
            c.save(System.IO.Path.Combine(dir, "cybenex.xml"));
            Assert.Equal("A1", new cybenexClass().load(System.IO.Path.Combine(dir, "cybenex.xml")).groups[0].code);
            // a folder that does not exist: the groups are not written, and the OK button must not close as if they were
            Assert.ThrowsAny<System.IO.IOException>(() => c.save(System.IO.Path.Combine(dir, "missing", "cybenex.xml")));
        }
    }
}
