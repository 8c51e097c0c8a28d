/*
 * Fixed tutorial data made of step ids, a map from step to chapter number, and the parameters of
 * two scripted orders. NAME_ENTRY and END have no entry in tutorial_chapter, so indexing the map
 * with them throws KeyNotFoundException; TryGetValue avoids that. Several steps share a chapter,
 * for example KITCHEN_1, KITCHEN_2 and COOK all map to 2.
 */
using System.Collections.Generic;

namespace VelteRo
{
    /// <summary>
    /// チュートリアルの静的データ
    /// </summary>
	public static class TutorialStep
	{
		//步骤
		public static readonly int NAME_ENTRY = 1;			//输入昵称
		/// <summary>
		/// Step ids rise in steps of 100 in the order listed, so comparing two ids follows that
		/// order.
		/// </summary>
		public static readonly int PROLOGUE_1 = 100;		//序章1
		public static readonly int CEHCK_ORDER = 200;		//菜的收集教学
		public static readonly int KITCHEN_1 = 300;			//厨房教学1
		public static readonly int KITCHEN_2 = 400;			//厨房教学2
		public static readonly int COOK = 500;				//做菜
		public static readonly int ORDER = 600;				//点餐
		public static readonly int PROLOGUE_2 = 700;		//序章2
		public static readonly int CHARA_ORDER = 800;		//艾丽丝订单
		public static readonly int GACHA = 900;				//抽卡
		public static readonly int DECK = 1000;				//设置卡组
		public static readonly int DANCE = 1100;			//舞台教学
		public static readonly int DANCE_STARTED = 1200;	//舞台教学start
		/// <summary>
		/// END sits far above every other step, so any listed step compares below it.
		/// </summary>
		public static readonly int END = 10000;				//结束

		//章节
		public static readonly Dictionary<int, int> tutorial_chapter = new Dictionary<int, int> { 
	        { TutorialStep.PROLOGUE_1,      1 }, 
	        { TutorialStep.CEHCK_ORDER, 	3 },
	        { TutorialStep.KITCHEN_1,      	2 }, 
	        { TutorialStep.KITCHEN_2,       2 }, 
	        { TutorialStep.COOK,      		2 }, 
	        { TutorialStep.ORDER,          	4 }, 
	        { TutorialStep.PROLOGUE_2,     	1 },
	        { TutorialStep.CHARA_ORDER,     5 },
	        { TutorialStep.GACHA, 			3 }, 
	        { TutorialStep.DECK,     		6 }, 
	        { TutorialStep.DANCE,     		1 },
	        { TutorialStep.DANCE_STARTED,   1 }
	    };	

		//点餐_1 参数
		public static readonly int ORDER_ID_1 					= 100;
		/// <summary>
		/// These are the values for the first scripted order, whose id is 100.
		/// </summary>
		public static readonly int ORDER_CLIENT_ID_1 			= 70000;
		public static readonly int ORDER_FOOD_ID_1 				= 2001;
		public static readonly int ORDER_FOOD_MATERIAL_ID_1_1 	= 5011;
		public static readonly int ORDER_FOOD_MATERIAL_ID_1_2 	= 13007;
		public static readonly int ORDER_FOOD_CREATE_EXP_1 		= 20;
		public static readonly int ORDER_FOOD_CREATE_MONEY_1 	= 4;
		public static readonly int ORDER_FOOD_COMPLETE_MONEY_1 	= 8;

		//点餐_2 参数
		public static readonly int ORDER_ID_2 					= 101;
		/// <summary>
		/// The second order (id 101) adds a character id. It uses the same food, materials,
		/// experience and money values as the first order.
		/// </summary>
		public static readonly int ORDER_CLIENT_ID_2 			= 1;
		public static readonly int ORDER_CLIENT_CHARA_ID_2 		= 1;
		public static readonly int ORDER_FOOD_ID_2 				= 2001;
		public static readonly int ORDER_FOOD_MATERIAL_ID_2_1 	= 5011;
		public static readonly int ORDER_FOOD_MATERIAL_ID_2_2 	= 13007;
		public static readonly int ORDER_FOOD_CREATE_EXP_2 		= 20;
		public static readonly int ORDER_FOOD_CREATE_MONEY_2 	= 4;
		public static readonly int ORDER_FOOD_COMPLETE_MONEY_2 	= 8;
	}
}
