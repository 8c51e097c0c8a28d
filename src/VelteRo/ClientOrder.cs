/*
 * Keeps the current client orders by slot, built from server JSON or from direct values, and works
 * out each order's rewards from master and user data. Each Order reads its food list from the
 * food-order master when it is built, then computes money, exp and affection in ResetOffer.
 * ClientOrder.ResetOffer reruns that step for every slot. CheckEmpty moves waiting orders to
 * present once their open time passes, and existOrders and ExistCount read that isExist flag.
 */
using System.Collections.Generic;
using System.Linq;
using jp_co_norterix_data;

namespace VelteRo {
    public class ClientOrder {
        private Dictionary<int, Order>  orders_ = new Dictionary<int, Order>();

        private MasterData  masterData;
        private UserData    userData;
        private Sound       sound;

        public ClientOrder() {
            masterData  = MasterData.Get();
            userData    = UserData.Get();
            sound       = Sound.Get();
            chara_cnt   = new Dictionary<int, int>();
        }

        /// <summary>
        /// Builds a new list on every call, sorted by open_time from earliest to latest. The Order
        /// objects in it are the same references stored here, so changes made to them show up in
        /// this class.
        /// </summary>
        public List<Order> orders {
            get {
                var sorted = orders_.OrderBy(s => s.Value.open_time);
                List<Order> res = new List<Order>();
                foreach (var item in sorted) {
                    res.Add(item.Value);
                }
                return res;
            }
        }

        public List<Order> existOrders {
            get {
                var sorted = orders_.Where(s=>s.Value.isExist).OrderBy(s=>s.Value.open_time);
                List<Order> res = new List<Order>();
                foreach (var item in sorted) {
                    res.Add(item.Value);
                }
                return res;
            }
        }

        public Dictionary<int, int> chara_cnt { get; private set; }

        public void Reset() {
            orders_.Clear();
        }

        public void SetOrder(int slot, int order_id, int client_id, int user_id, long open_time) {
            orders_[slot] = new Order(slot, order_id, client_id, user_id, open_time);
        }

        /// <summary>
        /// A null array leaves the current orders as they are. A non-null array, even an empty one,
        /// clears every slot first. When two entries share a slot, only the last one is kept.
        /// </summary>
        public void SetOrder(JSON2Array jsonArray) {
            if (null == jsonArray) {
                return;
            }
            Reset();

            for (int i = 0; i < jsonArray.size(); i++) {
                SetOrder(jsonArray.getJSON2Object(i));
            }
        }

        public void SetOrder(JSON2Object json) {
            if (null == json) {
                return;
            }

            int slot = json.getInt("slot");
            int order = json.getInt("order");
            int client = json.getInt("client");
            int user = json.getInt("user");
            long startAt = json.getLong("open");

            orders_[slot] = new Order(slot, order, client, user, startAt);
        }

        public Order GetOrder(int slot) {
            return orders_.ContainsKey(slot) ? orders_[slot] : null;
        }

        public int ExistCount() {
            int cnt = 0;
            foreach (var item in orders_) {
                if (!item.Value.isExist) {
                    continue;
                }
                cnt++;
            }
            return cnt;
        }

        public void ResetOffer() {
            foreach(var item in orders_) {
                item.Value.ResetOffer();
            }
        }

        /// <summary>
        /// Only orders that are not yet present are updated. wait becomes Util.LargeOf(0, open_time
        /// - now), and isExist turns true only when that result is 0. With open_time 1000 and now
        /// 970, the difference is 30, so the order keeps waiting. Once an order is present, later
        /// calls skip it, so this method never sets isExist back to false.
        /// </summary>
        public void CheckEmpty() {
            long now = Util.DateTimeSecond();
            foreach (var item in orders_) {
                var e = item.Value;
                if (e.isExist) {
                    continue;
                }
                
                e.wait = Util.LargeOf(0, e.open_time - now);
                e.isExist = (0 == e.wait);
            }
        }

        /// <summary>
        /// Keys arrive as client ids and are stored under the chara_id that the client master gives
        /// for each one. If two clients share a character, they fold into one entry and the later
        /// one wins.
        /// </summary>
        public void SetCharaCnt(Dictionary<int, int> _chara_cnt) {
            chara_cnt.Clear();
            
            foreach (var item in _chara_cnt) {
                int client_id = item.Key;
                int chara_id = masterData.mClient.Get(client_id).chara_id;
                chara_cnt[chara_id] = item.Value;
            }
        }

        /// <summary>
        /// The value under "chara_id" is looked up in the client master, and "cooldown" is stored
        /// under the chara_id that lookup returns. A null array keeps the previous contents; a
        /// non-null one clears them first.
        /// </summary>
        public void SetCharaCnt(JSON2Array jsonArray) {
            if (null == jsonArray) {
                return;
            }
            chara_cnt.Clear();

            for (int i = 0; i < jsonArray.size(); i++) {
                JSON2Object json = jsonArray.getJSON2Object(i);
                int cooldown_charaid = json.getInt("chara_id");
                int cooldown = json.getInt("cooldown");
                int chara_id = masterData.mClient.Get(cooldown_charaid).chara_id;
                chara_cnt[chara_id] = cooldown;
            }
        }

        /*========================================================================*/
        public class OrderItem {
            /// <summary>
            /// Asks for order_num of food_id. offer_items holds the food ids offered toward this
            /// item; TotalOfferCount counts them and ResetOffer clears them.
            /// </summary>
            public int                  food_id;
            public int                  order_num;
            public List<int>            offer_items;

            public OrderItem(int _food_id, int _order_num) {
                food_id = _food_id;
                order_num = _order_num;
                offer_items = new List<int>();
            }
        }

        public class Order {
            public int slot { get; private set; }
            public bool isExist;
            public int order_id;
            public int client_id;
            public int chara_id;
            public int user_id;
            public int money;
            public int exp;
            public int affection;
            public long open_time;
            public long wait;
            public List<OrderItem> orders = new List<OrderItem>();
            public int order_wait_text_index;

            /// <summary>
            /// wait is set at once from open_time, but isExist starts false even when wait is
            /// already 0. A new order therefore counts as present only after the next CheckEmpty.
            /// </summary>
            public Order(int _slot, int _order_id, int _client_id, int _user_id, long _open_time) {
                orders.Clear();

                slot            = _slot;
                order_id        = _order_id;
                client_id       = _client_id;
                user_id         = _user_id;
                open_time       = _open_time;
                wait            = Util.LargeOf(0, open_time - Util.DateTimeSecond());

                MasterData masterData = MasterData.Get();

                MFoodOrder.One od = masterData.mFoodOrder.Get(order_id);
                // For user_id 0 or below, the character comes from the client master and a random
                // wait-text index is chosen. For other users, chara_id and order_wait_text_index
                // stay 0.
                if (user_id <= 0) {
                    MClient.One cd = masterData.mClient.Get(client_id);
                    chara_id = cd.chara_id;
                    order_wait_text_index = Util.RandInt(0, 2);
                }

                for (int i = 0; i < od.order.Count; i++) {
                    MFoodOrder.Order item = od.order[i];
                    orders.Add(new OrderItem(item.food_id, item.num));
                }
                // Runs after the item list is filled, so the reward totals cover every food in the
                // order.
                ResetOffer();

                isExist = false;
            }

            /*======================================================================*/
            public void ResetOffer() {
                // When order_id is 0 or below, the method returns early. money, exp, affection and
                // offer_items are all left unchanged.
                if (order_id <= 0) {
                    return;
                }

                money = 0;
                exp = 0;
                
                MasterData  masterData  = MasterData.Get();
                UserData    userData    = UserData.Get();
                
                MFood masterFood = masterData.mFood;
                MFoodOrder.One od = masterData.mFoodOrder.dict[order_id];

                int maxlv = 1;
                // Example: two of food A at OrderMoney 30 plus one of food B at 10 give money 2*30
                // + 1*10 = 70. exp adds fd.exp times the count for each item in the same way.
                // maxlv ends as the highest user level among the foods.
                foreach(var item in orders) {
                    MFood.One fd = masterFood.Get(item.food_id);
                    int lv = userData.FoodLv(item.food_id);
                    money += fd.OrderMoney(lv) * item.order_num;
                    exp += fd.exp * item.order_num;
                    if (maxlv < lv) { maxlv = lv; }
                    item.offer_items.Clear();
                }
                // A nonzero sp_money or sp_exp replaces the summed total instead of adding to it.
                if (0 != od.sp_money) {
                    money = od.sp_money;
                }
                if (0 != od.sp_exp) {
                    exp = od.sp_exp;
                }

                // Reads the entry for the highest food level, so foods at levels 2 and 4 give
                // affection[3]. The affection list needs at least as many entries as that level.
                affection = od.affection[maxlv - 1];
            }

            /// <summary>
            /// Counts matches across the offer_items of every item, so offer lists [3, 5] and [3]
            /// give TotalOfferCount(3) = 2.
            /// </summary>
            public int TotalOfferCount(int food_id) {
                int cnt = 0;
                foreach (var item in orders) {
                    foreach (var item2 in item.offer_items) {
                        if (item2 == food_id) {
                            cnt++;
                        }
                    }
                }
                return cnt;
            }
        }
    }
}
