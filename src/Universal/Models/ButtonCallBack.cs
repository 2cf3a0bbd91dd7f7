/*
 * Button click callback signature that adds a verified flag, false unless given.
 */
using System;

namespace Universal.Models
{
    public delegate void ButtonCallBack(object sender, EventArgs e, bool verified = false);
}
