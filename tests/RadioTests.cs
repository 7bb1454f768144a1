using mototrbo_lib;
using mototrbo_lib.XCMP;
using RadioStub;
using Xunit;

namespace Tests
{
    // every test that uses TCP port 8002 (the radio stand-in) belongs to this collection
    [Collection("Radio8002")]
    public class RadioTests
    {
        static readonly RadioStandIn radio = StartRadio();

        static RadioStandIn StartRadio()
        {
            RadioStandIn r = new RadioStandIn();
            r.RadioId = 70001;
            r.Start();
            return r;
        }

        [Fact]
        public void ReadsRadioIdAndSignalingMode()
        {
            Mototrbo_Radio r = new Mototrbo_Radio("127.0.0.1");
            Assert.Equal(70001u, r.GetMototrboId());
            Assert.Equal(RSTATUS_SIGNALING_MODE.DIGITAL, r.GetMototrboSignalingMode());
        }

        [Fact]
        public void ChannelChangeIsReportedBack()
        {
            Mototrbo_Radio r = new Mototrbo_Radio("127.0.0.1");
            int chan = radio.Channel;
            XCMP_ChannelZoneSelRep rep = r.XCMP_ChannelZoneReq(CHZNSEL_FUNCTION.CHANNEL_UP, 0, 2);
            Assert.Equal(0, rep.Result);
            Assert.Equal(chan + 2, rep.Channel);
            Assert.Equal(radio.Zone, rep.Zone);
            Assert.Equal(0, r.XCMP_QueryItemsInList(NAV_MENU_LIST_OPTIONS.MAIN_MENU, NAV_DISPLAY_MODE.LIST).Result);
        }

        [Fact]
        public void LtrModeSendsOnlyAllowedRequests()
        {
            Mototrbo_Radio r = new Mototrbo_Radio("127.0.0.1");
            r.RadioOperationMode = RadioOperationMode.LTR;
            int before = radio.Requests;
            // In LTR mode the key request is not sent and null is returned.
            Assert.Null(r.XCMP_SendKey(KEY_FUNCTION.KEY_UP));
            r.XCMP_PUInput(PUI_TYPE.BUTTON, PUI_ID.TOP_BUTTON, PUI_STATE.PRESSED);
            r.XCMP_PUInput(PUI_TYPE.BUTTON, PUI_ID.RADIO_PROG_1, PUI_STATE.PRESSED);
            // allowed in LTR; once its reply is back the radio has read everything sent before it
            Assert.Equal(0, r.XCMP_ChannelZoneReq(CHZNSEL_FUNCTION.CHANNEL_UP, 0, 0).Result);
            // The two counted requests are the channel request and just one of the two PUInput
            // calls; LTR mode held the other back.
            Assert.Equal(before + 2, radio.Requests);
        }

        [Fact]
        public void NoAnswerGivesEmptyReply()
        {
            Mototrbo_Radio r = new Mototrbo_Radio("127.0.0.1");
            radio.Answer = false;
            // Without an answer the calls still return replies, marked by a non-zero Result rather
            // than an exception.
            XCMP_ChannelZoneSelRep rep = r.XCMP_ChannelZoneReq(CHZNSEL_FUNCTION.CHANNEL_UP, 0, 1);
            XCMP_NavRep list = r.XCMP_QueryItemsInList(NAV_MENU_LIST_OPTIONS.MAIN_MENU, NAV_DISPLAY_MODE.LIST);
            radio.Answer = true;
            Assert.NotEqual(0, rep.Result);
            Assert.NotEqual(0, list.Result);
        }
    }
}
