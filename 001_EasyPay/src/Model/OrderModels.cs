/*
 * Order data in two shapes: the local list of order numbers with their creation times, which
 * JsonConfig keeps as LocalStorageOrderModel.json when given no path, and the pay server's order
 * history, wrapped in succ and data like its other answers.
 */
using System;
using System.Collections.Generic;

namespace EasyPay.Model
{
    /// <summary>
    /// 本地存储的订单，保存在模型自己的 JSON 文件中
    /// </summary>
    public class LocalStorageOrderModel
    {
        public DateTime UpLoadTime { get; set; }
        public List<OrderInfo> OrderInfo { get; set; }
    }

    public class OrderInfo
    {
        public DateTime CreationTime { get; set; }
        public string OrderNo { get; set; }
    }

    /// <summary>
    /// 历史订单
    /// </summary>
    public class OrderModel
    {
        public string outTradeId { get; set; }
        public string subject { get; set; }
        public double price { get; set; }
        public string createTime { get; set; }
    }

    public class UserOrdersModel
    {
        public bool succ { get; set; }
        public List<OrderModel> data { get; set; }
    }
}
