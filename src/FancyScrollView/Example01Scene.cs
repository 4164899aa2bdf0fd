/*
 * Shows the exchange button unless PlayerPrefs marks voucher 0 as redeemed, then loads the scroll
 * view with two cells whose messages are "0" and "1".
 */
using System.Linq;
using UnityEngine;

namespace FancyScrollView
{
    /// <summary>
    /// Example 01 Scene
    /// </summary>
    public class Example01Scene : MonoBehaviour
    {
        [SerializeField]
        Example01ScrollView scrollView = null;
        public float NowChoose;
        public GameObject 兌換按鈕;

        void Start()
        {
            // GetInt returns 0 for a missing key, so the button stays visible until this flag is
            // exactly 1.
            if (PlayerPrefs.GetInt("兌換券_" + 0 + "_成功兌換") != 1)
            {
                兌換按鈕.SetActive(true);
            }

            // Generate and update dummy data
            var items = Enumerable
                .Range(0, 2)//項目列
                .Select(i => new Example01CellDto { Message = i.ToString() })
                .ToList();
            scrollView.UpdateData(items);
        }
    }
}
