/*
 * Checks two device-settings classes, SearchDevProps and DevPropsSimple, through their public
 * members only. The first two tests cover SearchDevProps: turning protocol and archive codes into
 * text and back, and the status text that follows cur_status. The last two cover DevPropsSimple:
 * how the database file name is built from the model name, address and link, and how FullAdress
 * shows either the COM port or the IP link depending on type. Each test builds its own object, so
 * no state passes between tests.
 */
using Xunit;

namespace mn2.Tests
{
    public class DevPropsTests
    {
        [Fact]
        public void protocol_and_archive_strings_map_back_to_their_codes()
        {
            SearchDevProps d = new SearchDevProps();
            for (byte code = 0; code <= 1; code++)
                Assert.Equal(code, d.protstr2byte(d.cur_prot2str(code)));
            for (byte code = 0; code <= 2; code++)
                Assert.Equal(code, d.arcstr2byte(d.cur_arc2str(code)));
            // the controller protocol and unknown codes read back as 0
            Assert.Equal(0, d.protstr2byte(d.cur_prot2str(3)));
            Assert.Equal(d.cur_arc2str(0), d.cur_arc2str(9));
            // Setting Archive_str parses the text, so the archive field follows it: the text of
            // code 2 sets archive to 2.
            d.Archive_str = d.cur_arc2str(2);
            Assert.Equal(2, d.archive);
        }

        [Fact]
        public void status_texts_follow_cur_status()
        {
            // Right after this constructor, Status_str reads as stopped. Setting cur_status to 1,
            // 4 and then 0 gives responding, stopped at the error limit, and not responding.
            SearchDevProps d = new SearchDevProps("T", 1, 1, 0, 0, true, 0, 1, 3, 0, 502);
            Assert.Equal("Остановлен", d.Status_str);
            d.cur_status = 1;
            Assert.Equal("Отвечает", d.Status_str);
            d.cur_status = 4;
            Assert.Equal("Остановлен (лимит ошибок)", d.Status_str);
            d.cur_status = 0;
            Assert.Equal("Не отвечает", d.Status_str);
            // ToolTipData carries the current status text.
            Assert.Contains("Не отвечает", d.ToolTipData);
        }

        [Fact]
        public void renaming_makes_a_new_db_name()
        {
            DevPropsSimple d = new DevPropsSimple();
            d.adress = 5;
            d.ModelName = "TM 1";
            string first = d.db_name;
            d.ModelName = "TM/2";
            Assert.NotEqual(first, d.db_name);
            Assert.EndsWith(".mdb", d.db_name);
            // The slash in the model name does not reach the file name.
            Assert.DoesNotContain("/", d.db_name);
            d.adress = 6;
            // db_name keeps the name made at the last rename, while db_name_generator already uses
            // address 6, so changing the address alone does not change db_name.
            Assert.NotEqual(d.db_name, d.db_name_generator());
            // same model and address on two links give two names
            string on_com1 = d.db_name_generator();
            d.com_num = 2;
            Assert.NotEqual(on_com1, d.db_name_generator());
            // Setting type to 1 makes the name use the IP link, and a different port alone is
            // enough to give a different name.
            d.type = 1;
            d.IP_address = MyCommonFunc.IPs_to_UInt32(127, 0, 0, 1);
            string on_ip1 = d.db_name_generator();
            d.IP_port = 503;
            Assert.NotEqual(on_ip1, d.db_name_generator());
        }

        [Fact]
        public void full_address_shows_the_link_of_either_type()
        {
            DevPropsSimple d = new DevPropsSimple();
            d.com_num = 7;
            d.IP_address = MyCommonFunc.IPs_to_UInt32(127, 0, 0, 1);
            d.IP_port = 502;
            Assert.Equal("COM7", d.FullAdress);
            // Before type is set, FullAdress shows the COM form and ignores the IP fields. With
            // type 1 it shows address:port.
            d.type = 1;
            Assert.Equal("127.0.0.1:502", d.FullAdress);
        }
    }
}
