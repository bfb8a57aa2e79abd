# Stand-in for SQL Server: answers the TDS pre-login and login on 127.0.0.1 and runs no queries.
# Lets in user sst with password <db-password> to the databases it is given.
# Usage: python3 stubs/sqlserver.py PORT DATABASE...
import socket, socketserver, struct, sys

def packet(payload):
    return struct.pack(">BBHHBB", 4, 1, len(payload) + 8, 0, 1, 0) + payload

def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")

def token(kind, body):
    return struct.pack("<BH", kind, len(body)) + body

def error(number, message):
    body = struct.pack("<iBBH", number, 1, 14, len(message)) + message.encode("utf-16-le")
    return token(0xAA, body + b_varchar("sqlserver.py") + bytes(5)) + b"\xfd\x02" + bytes(11)

class Login(socketserver.BaseRequestHandler):
    def message(self):
        data = b""
        while True:
            header = self.request.recv(8, socket.MSG_WAITALL)
            if len(header) < 8:
                return None
            length = struct.unpack(">H", header[2:4])[0]
            data += self.request.recv(length - 8, socket.MSG_WAITALL)
            if header[1] & 1:
                return data

    def handle(self):
        self.message()
        table = struct.pack(">BHHBHHBHHBHHBHH", 0, 26, 6, 1, 32, 1, 2, 33, 1, 3, 34, 0, 4, 34, 1)
        self.request.sendall(packet(table + b"\xff" + bytes([16, 0, 0, 0, 0, 0, 2, 0, 0])))
        login = self.message()
        if login is None:
            return
        def field(at):
            offset, length = struct.unpack("<HH", login[at:at + 4])
            return login[offset:offset + 2 * length]
        password = bytes((b ^ 0xA5) >> 4 | ((b ^ 0xA5) & 15) << 4 for b in field(44)).decode("utf-16-le")
        user, database = field(40).decode("utf-16-le"), field(68).decode("utf-16-le")
        if user != "sst" or password != "<db-password>":
            reply = error(18456, "Login failed")
        elif database not in sys.argv[2:]:
            reply = error(4060, "Cannot open database")
        else:
            ack = b"\x01\x74\x00\x00\x04" + b_varchar("sqlserver.py") + bytes([16, 0, 0, 0])
            reply = token(0xE3, b"\x01" + b_varchar(database) + b_varchar("master")) + token(0xAD, ack) + b"\xfd" + bytes(12)
        self.request.sendall(packet(reply))
        while reply[0] == 0xE3 and self.request.recv(4096):  # the client ends an accepted login
            pass

class Server(socketserver.ThreadingTCPServer):
    daemon_threads = allow_reuse_address = True

with Server(("127.0.0.1", int(sys.argv[1])), Login) as server:
    print("listening", flush=True)
    server.serve_forever()
