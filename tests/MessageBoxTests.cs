/*
 * Tests the static registry of message boxes and the steps of sending a message. Boxes are found
 * and removed by function code and handed to Saving and Loading handlers. A box must have a
 * function code, a name and a code not yet in use. Sending raises BeforeMessage, where a handler
 * can cancel, and runs the data-saving and e-mail steps that the box enables. It then raises
 * AfterMessage, unless a step throws, in which case AfterMessageError gets the exception. The
 * registry and events are static, so each test removes the boxes and handlers it added.
 */
using System;
using System.Collections.Generic;
using Tallatra.SAOT.Object;
using Tallatra.SAOT.Service;
using Xunit;

namespace Tallatra.SAOT.Tests
{
    public class MessageBoxTests
    {
        [Fact]
        public void BoxesAreAddedFoundRemovedAndHandedToStorage()
        {
            MessageBox box = new MessageBox("STORE") { Name = "store" };
            MessageBox.AddMessageBox(box);
            Assert.Same(box, MessageBox.GetMessageBoxByFunctionCode("STORE"));

            List<MessageBox> saved = null;
            // Copies the list, so the assertion sees the boxes as they were passed even if that
            // list changes afterwards.
            MessageBox.MesageBoxPersistence onSaving = boxes => saved = new List<MessageBox>(boxes);
            // A Loading handler adds boxes to the list it is given, and LoadingMessageBoxes is
            // expected to register them, so LOADED can be found afterwards.
            MessageBox.MesageBoxPersistence onLoading = boxes => boxes.Add(new MessageBox("LOADED") { Name = "loaded" });
            MessageBox.SavingEvent += onSaving;
            MessageBox.LoadingEvent += onLoading;
            try
            {
                MessageBox.SavingMessageBoxes();
                MessageBox.LoadingMessageBoxes();
            }
            finally
            {
                MessageBox.SavingEvent -= onSaving;
                MessageBox.LoadingEvent -= onLoading;
            }
            Assert.Contains(box, saved);
            Assert.NotNull(MessageBox.GetMessageBoxByFunctionCode("LOADED"));

            MessageBox.RemoveMessageBoxByFunction("STORE");
            MessageBox.RemoveMessageBoxByFunction("LOADED");
            Assert.Null(MessageBox.GetMessageBoxByFunctionCode("STORE"));
            Assert.Null(MessageBox.GetMessageBoxByFunctionCode("LOADED"));
        }

        [Fact]
        public void BoxNeedsFunctionCodeNameAndAUniqueCode()
        {
            Assert.Throws<ArgumentNullException>(() => MessageBox.AddMessageBox(new MessageBox(null) { Name = "no code" }));
            // A box with a code but no Name is refused, also with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => MessageBox.AddMessageBox(new MessageBox("NONAME")));
            MessageBox.AddMessageBox(new MessageBox("TAKEN") { Name = "first" });
            try
            {
                // A second box with an already registered code also gives ArgumentNullException,
                // not ArgumentException.
                Assert.Throws<ArgumentNullException>(() => MessageBox.AddMessageBox(new MessageBox("TAKEN") { Name = "second" }));
            }
            finally
            {
                MessageBox.RemoveMessageBoxByFunction("TAKEN");
            }
            Assert.Null(MessageBox.GetMessageBoxByFunctionCode("NONAME"));
        }

        [Fact]
        public void CanceledMessageGoesNowhere()
        {
            bool saved = false, after = false;
            // Setting IsCanceled in BeforeMessage stops the send. Saving, though enabled, is not
            // called, and neither is AfterMessage.
            MessageBox.MessageHandle onBefore = e => e.IsCanceled = true;
            MessageBox.MessageHandle onAfter = e => after = true;
            EventHandler<Message> onSaving = (sender, e) => saved = true;
            MessageBox.BeforeMessage += onBefore;
            MessageBox.AfterMessage += onAfter;
            EventEngine.DataSaving += onSaving;
            try
            {
                // The box is never added to the registry; SendMessage works on the instance it is
                // called on.
                new MessageBox("CANCEL") { Name = "cancel", DatabaseEnable = true }.SendMessage(new Message());
            }
            finally
            {
                MessageBox.BeforeMessage -= onBefore;
                MessageBox.AfterMessage -= onAfter;
                EventEngine.DataSaving -= onSaving;
            }
            Assert.False(saved);
            Assert.False(after);
        }

        [Fact]
        public void StepThatThrowsEndsInAfterMessageError()
        {
            bool mailed = false, after = false;
            Exception error = null;
            EventHandler<Message> onSaving = (sender, e) => { throw new InvalidOperationException("not saved"); };
            EventHandler<Message> onMailing = (sender, e) => mailed = true;
            MessageBox.MessageHandle onAfter = e => after = true;
            MessageBox.MessageErrHandle onError = (e, exception) => error = exception;
            EventEngine.DataSaving += onSaving;
            EventEngine.EmailSending += onMailing;
            MessageBox.AfterMessage += onAfter;
            MessageBox.AfterMessageError += onError;
            try
            {
                // Both steps are enabled; the assertions show that saving runs first, since its
                // throw keeps mailing from running.
                new MessageBox("FAIL") { Name = "fail", DatabaseEnable = true, EmailEnable = true }.SendMessage(new Message());
            }
            finally
            {
                EventEngine.DataSaving -= onSaving;
                EventEngine.EmailSending -= onMailing;
                MessageBox.AfterMessage -= onAfter;
                MessageBox.AfterMessageError -= onError;
            }
            // The saving handler's exception reaches AfterMessageError as it was thrown, and
            // AfterMessage is not raised.
            Assert.IsType<InvalidOperationException>(error);
            Assert.False(mailed);
            Assert.False(after);
        }
    }
}
