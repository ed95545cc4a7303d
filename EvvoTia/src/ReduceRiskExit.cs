/*
 * Pulls a losing position's time-stop orders forward once most of its time-stop window has passed.
 * Evaluate measures the time since the position was created as a percentage of the span up to
 * TimeStop. When that passes 75 while total profit is below zero, it sets Triggered and resends
 * each time-stop order with a good-after time of now.
 */
using System;
using System.Linq;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    public class ReduceRiskExit : IAdvancedExit
    {
        private Position _position;
        private bool _triggered;

        private readonly double TIMESTOP_PERCENT_COMPLETE_TRESHOLD = 75;

        public Position Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public bool Triggered
        {
            get { return _triggered; }
        }

        public ReduceRiskExit(Position position)
        {
            _position = position;
        }

        public void Evaluate()
        {
            if(_position != null)
            {


                if (_position.TimeStop != null && _position.Shares != 0 && _position.TimeStopOrder !=null){
                    var created = _position.Created;
                    var difference = (TimeSpan)(_position.TimeStop - created);
                    // Example: created at 9:30 with a time stop at 10:30 and now 10:15 gives 45 /
                    // 60 * 100 = 75, which is not above the threshold; a minute later it is about
                    // 76.7.
                    var percentComplete = (ServerFormats.Now - created).TotalMinutes / difference.TotalMinutes * 100;

                    // Triggered is not checked first, so each call that still meets these
                    // conditions sends the modifications again.
                    if (percentComplete > TIMESTOP_PERCENT_COMPLETE_TRESHOLD && _position.TotalProfit < 0 ) {
                        _triggered = true;
                        foreach (var order in _position.TimeStopOrder.ToList())
                        {
                            TradeOrder myNewOrder = new TradeOrder(order);
                            myNewOrder.GoodAfterTime = ServerFormats.Now;
                            _position.Broker.ModifyOrder(myNewOrder);
                        }
                    } 
                }
            }


        }
    }
}
