"""Stand-in for the mail server: an SMTP sink on this machine that keeps each message it
receives as one .eml file in a folder, for a person or a test to read.

usage: python3 smtp_sink.py PORT FOLDER
"""
import asyncore
import os
import smtpd
import sys
import time


class FolderSink(smtpd.SMTPServer):
    def __init__(self, port, folder):
        super().__init__(("127.0.0.1", port), None, decode_data=False)
        self.folder = folder

    def process_message(self, peer, mailfrom, rcpttos, data, **kwargs):
        name = "%d-%d.eml" % (time.time_ns(), os.getpid())
        envelope = "X-Envelope-From: %s\r\nX-Envelope-To: %s\r\n" % (mailfrom, ", ".join(rcpttos))
        with open(os.path.join(self.folder, name + ".part"), "wb") as message:
            message.write(envelope.encode() + data)
        os.rename(os.path.join(self.folder, name + ".part"), os.path.join(self.folder, name))


if __name__ == "__main__":
    os.makedirs(sys.argv[2], exist_ok=True)
    FolderSink(int(sys.argv[1]), sys.argv[2])
    asyncore.loop()
